/*
 * Carries a numeric ModBus exception code as an IOException.
 */
namespace NorriZo
{
    public class ModBusException : System.IO.IOException
    {
        public readonly int ExceptionCode;

        public ModBusException(int code)
        {
            ExceptionCode = code;
        }
    }
}
