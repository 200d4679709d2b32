/*
 * Builds a servo table from a source. It picks every array item whose name starts with "pServo",
 * reads them in one GetItems call, and lays them out with one column per item and one row per
 * element index. GetServoData replaces both lists on each call, so calling it again discards the
 * earlier table.
 */
using System.Collections.Generic;

namespace NorriZo
{
    /// <summary>
    /// Table of the servo array items ("pServo..."): one column per array, one row per servo.
    /// </summary>
    public class ServoData
    {
        public string Description = "Servos";
        public List<string> ServoColumnHeaders = new List<string>();
        public List<List<string>> Values = new List<List<string>>();

        public ServoData()
        {
        }

        public void GetServoData(AgamaItemSource source)
        {
            ServoColumnHeaders = new List<string>();
            Values = new List<List<string>>();
            ServoColumnHeaders.Add("Servo");

            List<string> names = new List<string>();
            foreach (string name in source.ItemDef.GetItemNames())
                if (name.StartsWith("pServo") && source.ItemDef.GetItem(name).IsArray)
                    names.Add(name);

            List<AgamaItem> items = new List<AgamaItem>(source.GetItems(names, AgamaOp.NullProgressCallback));
            int servoCount = 0;
            foreach (AgamaItem item in items)
            {
                ServoColumnHeaders.Add(item.GetDescriptionDisplayString());
                if (item.ValueCount > servoCount)
                    servoCount = item.ValueCount;
            }

            // The row count is the length of the longest array, and shorter arrays leave empty
            // cells. For example, arrays of 8 and 6 values give 8 rows, with the last two cells of
            // the second array blank. Row labels count from 1.
            for (int servo = 0; servo < servoCount; servo++)
            {
                List<string> row = new List<string>();
                row.Add("Servo " + (servo + 1));
                foreach (AgamaItem item in items)
                    row.Add(servo < item.ValueCount ? item.GetValueDisplayString(servo) : "");
                Values.Add(row);
            }
        }
    }
}
