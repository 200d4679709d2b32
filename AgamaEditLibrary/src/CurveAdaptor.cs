/*
 * Builds the item names that hold burner curve data and looks the items up in an AgamaItemSource.
 * Each name joins the "cc" prefix with fragments picked by index from the parallel readonly
 * arrays: swPos selects the switch fragment (0 variable, 1 fixed) and fuel selects the fuel
 * fragment (0 or 1). Name builders and their Get counterparts come in pairs, so a caller can form
 * a name without touching the source. CurveHasProperty checks the item definition first, letting
 * callers skip properties that a curve lacks.
 */
using System.Collections.Generic;

namespace NorriZo
{
    public class CurveAdaptor
    {
        /// <summary>
        /// Source used for all item lookups; the constructor sets it, and FuelNames and the Get
        /// methods dereference it.
        /// </summary>
        AgamaItemSource File;

        //This class holds a hardcoded mapping of curve item names.
        public readonly string XCoordName = "Fuel";

		public readonly string CurveItemNamePrefix = "cc";
		public readonly string CurveLengthTagFragment = "FirstInvalidPoint";
		public readonly string[] SwitchTagFragments = new string[] { "VariableSpeed", "FixedSpeed" };
		public readonly string[] SwitchPositionNames = new string[] { "Variable Speed", "Fixed Speed" };		
		public readonly string[] FuelTagFragments = new string[] { "1", "2" };
        public readonly string[] FuelGenericNames = new string[] { "Fuel 1", "Fuel 2" };
        public readonly string[] FuelTypeKeys = new string[] { "Fuel1TypeName", "Fuel2TypeName" };

        public string[] FuelNames
        {
            get
            {
                var r = new string[FuelTypeKeys.Length];
                for (int i = 0; i < r.Length; ++i)
                {
                    // Two-step lookup: the key "Fuel1TypeName" or "Fuel2TypeName" yields an item
                    // name, and that item's display string goes in the brackets. Index i also
                    // indexes FuelGenericNames, so the two arrays must stay the same length.
                    r[i] = FuelGenericNames[i] + " ("
                        + File.GetItem(File.ItemDef.GetKeyValue(FuelTypeKeys[i])).GetValueDisplayString()
                        + ")";
                }
                return r;
            }
        }

		//swSpecific variables bear in mind that VSFS switch controls VariableSpeed and/or FixedSpeed

		public readonly string[] SwitchCtlTagFragments = new string[] { "VS", "FS" };
		public readonly string[] CurveSpecialTagFragments = new string[]{"Standby", "Purge", "Ignition"};
		public readonly string[] CurveSpecialNames = new string[]{ "Standby", "Purge", "Ignition"};
		public readonly string[] GroupSpecialTagFragments = new string[]{"LowFire", "Avoid", "HighFire"};
		public readonly string[] GroupSpecialNames = new string[]{"Low Fire", "Avoid", "High Fire"};
        
        public CurveAdaptor(AgamaItemSource file)
        {
        	File=file;
        }

        public List<string> GetCurveNames()
        {
            return File.ItemDef.CurveNames;
        }

        /// <summary>
        /// Returns a new list, in the definition's order, holding every curve name except the
        /// "Fuel" x-coordinate curve.
        /// </summary>
        public List<string> GetYCoordCurveNames()
        {
            var allnames = File.ItemDef.CurveNames;
            var retlist = new List<string>();
            foreach (var cn in allnames)
            {
                if (cn == XCoordName)
                    continue;
                retlist.Add(cn);
            }
            return retlist;
        }

        /// <summary>
        /// Example: curveName "Air", swPos 0, fuel 1 gives "ccAir_2_VariableSpeed". An index
        /// outside 0..1 throws IndexOutOfRangeException.
        /// </summary>
        public string GetCurveItemName(string curveName, int swPos, int fuel)
        {
            return string.Format("{0}{1}_{2}_{3}", CurveItemNamePrefix, curveName, FuelTagFragments[fuel],
                                    SwitchTagFragments[swPos]);
        }

        public AgamaItem GetCurveItem(string curveName, int swPos, int fuel)
        {
        	return File.GetItem(GetCurveItemName(curveName, swPos, fuel));
        }

		/// <summary>
		/// Unlike curve names, this uses the short "VS"/"FS" fragments and puts the fuel suffix
		/// last, with no separator before the fragment.
		/// </summary>
		public string GetGroupLengthItemName(int swPos, int fuel)
		{
			//ex. ccVSFirstInvalidPoint_1
			return string.Format("{0}{1}{2}_{3}", CurveItemNamePrefix, SwitchCtlTagFragments[swPos], 
							CurveLengthTagFragment, FuelTagFragments[fuel]);
		}

		public AgamaItem GetGroupLengthItem(int swPos, int fuel)
		{
			return File.GetItem(GetGroupLengthItemName(swPos,fuel));
		}

        //ex. ccLowFire_2_VariableSpeed
        public string GetSpecialGroupPropertyName(string property, int swPos, int fuel)
        {
            return string.Format("{0}{1}_{2}_{3}", CurveItemNamePrefix, property, FuelTagFragments[fuel],
                                    SwitchTagFragments[swPos]);
        }

        public AgamaItem GetSpecialGroupProperty(string property, int swPos, int fuel)
        {
            return File.GetItem(GetSpecialGroupPropertyName(property, swPos, fuel));
        }

        /// <summary>
        /// The property sits between the fuel and switch fragments; for example "Air", "Standby",
        /// 0, 1 gives "ccAir_1_Standby_FixedSpeed".
        /// </summary>
        public string GetSpecialCurvePropertyName(string curveName, string property, int swPos, int fuel)
        {
            return string.Format("{0}{1}_{2}_{3}_{4}", CurveItemNamePrefix, curveName, FuelTagFragments[fuel], property,
                                    SwitchTagFragments[swPos]);
        }

        public AgamaItem GetSpecialCurveProperty(string curveName, string property, int swPos, int fuel)
        {
            return File.GetItem(GetSpecialCurvePropertyName(curveName, property, swPos, fuel));
        }

        /// <summary>
        /// Consults only the item definition and fetches no item, so it is a cheap test to run
        /// before GetSpecialCurveProperty.
        /// </summary>
        public bool CurveHasProperty(string curveName, string property, int swPos, int fuel)
        {
            var name = GetSpecialCurvePropertyName(curveName, property, swPos, fuel);
            return File.ItemDef.HasItem(name);
        }
    }
}
