namespace NorriZo
{
    /// <summary>
    /// Summary description for Common.
    /// </summary>
	public class Common
	{
		public char[] whiteSpace;

		public Common()
		{
			//
			// Assign array with known white space chars
			//
			whiteSpace = new char[]{' ', '\t', '\r', '\n'};
		}

		//
		// Enumerate for possible control type items
		//
		public enum eItemContext
		{
			eNone,
			eOffline,
			eOnline,
			eEditor
		}

		/// <summary>
		/// Levels are compared by their numeric order. RO comes last, so it compares above Factory.
		/// </summary>
		public enum eSecLevel
		{
			//Ordering, do not change (Implied ordering security levels)
			N,  //No Privileges Needed 
			O,  //Operator
			T,  //Technician
			oT, //OEM Tech
			E,  //Engineer
			oE, //OEM Eng
			F,  //Factory
			RO  //Read Only
		}

		public enum eAgamaCurveSel
		{
			eFixed,
			eVariable
		}

		public enum eSwitchSetting
		{
			eNotReq,
			eSetToVariable,
			eSetToFixed
		}

        public enum eDecPtType
        {
            eLiteral,
            eItem
        }
	}
}
