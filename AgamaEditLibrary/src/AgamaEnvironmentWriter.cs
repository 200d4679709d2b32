/*
 * Writes an edited configuration to a connected FlexFit. It checks security level and version,
 * reads the device's current values as a backup, and finds the items that differ. It then asks the
 * user through InteractionRequired about items the security level blocks and about rule
 * violations, writes with a readback check, and on failure can retry or restore the backup.
 * Environment and Connection must be set before WriteEnvironmentToAgama. NewOperationName and
 * InteractionRequired are invoked without null checks, so handlers must be attached.
 */
namespace NorriZo {
	using System.Collections.Generic;
	using System;
	using System.Windows.Forms;

	/// <summary>This method class contains methods for writing a parameter configuration to the
	/// FlexFit with a backup, progress reporting, and error checking.</summary>
	public class AgamaEnvironmentWriter {
		public AgamaItemEnvironment Environment;
		public AgamaConnection Connection;

		/// <summary>
		/// Versions 0 to 3 share one override. Any other itemDef.Version has no key, and the lookup
		/// before the rule check throws KeyNotFoundException.
		/// </summary>
		public AgamaEnvironmentWriter() {
			ruleOverrides[0] = RuleVariableOverride;
			ruleOverrides[1] = RuleVariableOverride;
			ruleOverrides[2] = RuleVariableOverride;
			ruleOverrides[3] = RuleVariableOverride;
			
			// Maps servo function enum names to the bit items that record whether that function is
			// assigned to some servo.
			servoEnabledVarMap["Fuel1Valve"]     = "vServoEnabledFuel1Valve";
			servoEnabledVarMap["Fuel2Valve"]     = "vServoEnabledFuel2Valve";
			servoEnabledVarMap["Fuel1or2Valve"]  = "vServoEnabledFuel1Or2Valve";
			servoEnabledVarMap["FDDamper"]       = "vServoEnabledFDDamper";
			servoEnabledVarMap["Aux"]            = "vServoEnabledAux";
			servoEnabledVarMap["FGR"]            = "vServoEnabledFGRDamper";
			servoEnabledVarMap["DraftDamper"]    = "vServoEnabledDraftDamper";
			servoEnabledVarMap["Aux2"]           = "vServoEnabledAux2";
			servoEnabledVarMap["Aux3"]           = "vServoEnabledAux3";
		}
		
		/// <summary>
		/// Collects the enum names held in pServoFunction, then builds one fresh bit item per map
		/// entry, set to 1 if its function is in use and 0 if not. For example, values [Fuel1Valve,
		/// FDDamper] set vServoEnabledFuel1Valve and vServoEnabledFDDamper to 1 and the other seven
		/// to 0.
		/// </summary>
		List<AgamaItem> ServoFunctionVarOverride(AgamaItemEnvironment env, Dictionary<string, string> servoEnabledVarMap) {
      var overrideItems = new List<AgamaItem>();
      
      // find the servo function names
      var servoFunctionNames = new Dictionary<string, bool>();
      var servoFunctionItem = (AgamaItemUINT8)env.GetItem("pServoFunction");
      AgamaEnumGroup enums = env.ItemDef.GetEnumGroup(servoFunctionItem.EnumGroupName);
      for (var i=0; i<servoFunctionItem.ValueCount; i++) {
        // The raw value is used as the enum's ordinal, which AppendEnum sets to its position in
        // the group's list.
        servoFunctionNames[enums.GetEnum((int) servoFunctionItem.GetRawValue(i)).Name] = true;
      }

      foreach (var funcName in servoEnabledVarMap.Keys) {
        var servoEnableItem = (AgamaItemBit) env.ItemDef.GetNewItem(servoEnabledVarMap[funcName]);
        if (servoFunctionNames.ContainsKey(funcName)) servoEnableItem.SetRawValue(0, 1);
        else                                          servoEnableItem.SetRawValue(0, 0);
        overrideItems.Add(servoEnableItem);
      }
      return overrideItems;
    }
		
		List<AgamaItem> RuleVariableOverride(AgamaItemEnvironment env) {
		  return ServoFunctionVarOverride(env, servoEnabledVarMap);
		}

		System.Collections.Generic.Dictionary<int, RuleVariableOverrider> ruleOverrides = new System.Collections.Generic.Dictionary<int, RuleVariableOverrider>();
		delegate System.Collections.Generic.List<AgamaItem> RuleVariableOverrider(AgamaItemEnvironment env);
		Dictionary<string, string> servoEnabledVarMap = new Dictionary<string, string>();

		/// <summary>The event that gets triggered as the operation makes progress.</summary>
		public event ProgressReportCallback ProgressMade;
		/// <summary>The event that gets triggered when the operation encounters something it needs to ask the user about.</summary>
		public event InteractionRequestCallback InteractionRequired;
		/// <summary>The event that gets triggered when the operation goes through its sub-phases.</summary>
		public event StatusMessageCallback NewOperationName;

		/// <summary>Write the environment to the associated FlexFit.</summary>
		/// <returns>Whether the write was successful.</returns>
		public bool WriteEnvironmentToAgama() {
			
			var itemDef = Environment.ItemDef;

			// The SecurityLevel values of these two items are the thresholds for writing at all
			// and for writing switched items.
			var SecurityItem = itemDef.GetItemByKey("UsbWriteEnableName");
			var CurveLockItem = itemDef.GetItemByKey("CurveLockName");
			var itemNames = new Dictionary<string, bool>();

			var securityLevel = (int) Connection.SecurityLevel;
			// Make sure security level is OK to write
			if (securityLevel < SecurityItem.SecurityLevel) throw new AgamaConnectionException("Insufficient security level on FlexFit");

			// Make sure FlexFit and writing environment are the same version
			if (itemDef.Version != Connection.ItemDef.Version) throw new AgamaConnectionException(string.Format("Can't write items of version {0} to FlexFit version {1}", itemDef.ReleaseName, Connection.ItemDef.ReleaseName));

			// Decide which items to read
			foreach (AgamaItem item in itemDef.GetAllItems()) {
				// The read set holds every persistent item plus the items their rules refer to, so
				// the rule check below runs against the device's own values for those references.
				// The dictionary serves as a set.
				if (item.Persistent) {
					itemNames[item.Name] = true;
					foreach (var referencedName in item.Rule.GetReferencedItems()) {
						itemNames[referencedName] = true;
					}
				}
			}

			// Read backup
			NewOperationName("Reading current FlexFit data");
			var backup = AgamaOp.ReadEnvironmentFromAgama(itemNames.Keys, Connection, ProgressMade);

			// Build a new set of copies of persistent items for the new environment
			var orig = new AgamaItemEnvironment(itemDef);
			// orig holds only copies of persistent items, so it is unaffected when backup's
			// entries are replaced below. It is also the source for an undo.
			foreach (AgamaItem item in backup.GetAllItems()) {
				if (item.Persistent) {
					orig.PutItem(item.Copy());
				}
			}

			// Item write loop
			var toWrite = new List<AgamaItem>();

			// Find items that need to be written
			foreach (AgamaItem item in Environment.GetAllItems()) {
				// orig has only persistent items, so an item here that is neither NoWrite nor
				// persistent makes orig.GetItem throw ItemNotFoundException.
				if (!item.NoWrite && !item.Equals(orig.GetItem(item.Name))) {
					toWrite.Add(item);
				}
			}

			var unwritableItems = new List<AgamaItem>();
			var writableItems = new List<AgamaItem>();
			int securityChoice;

			// The lists are rebuilt on each pass because choosing "check again" rereads
			// Connection.SecurityLevel, which may have been raised meanwhile.
			do {
        // recalculate writable / unwritable items
        writableItems.Clear();
        unwritableItems.Clear();
        securityChoice = 0;
        var hasSwitchedItem = false;

        var unwritableNames = new Dictionary<string, bool>();

        // Find items that cannot be written here
        securityLevel = (int) Connection.SecurityLevel;
        foreach (AgamaItem item in toWrite) {
          if (item.SecurityLevel > securityLevel) {
            unwritableItems.Add(item);
            unwritableNames[item.Name] = true;
          } else if (item.Switched) {
            hasSwitchedItem = true;
          }
        }

        // Additional checks for curve lock
        if (hasSwitchedItem && securityLevel < CurveLockItem.SecurityLevel) {
          // Switched items also need the curve lock level. For example, at level 2 with
          // CurveLockItem at level 3, a switched item needing level 1 becomes unwritable. This
          // check runs only when some switched item passed the first test.
          foreach (AgamaItem item in toWrite) {
            if (item.Switched && !unwritableNames.ContainsKey(item.Name)) {
              unwritableItems.Add(item);
              unwritableNames[item.Name] = true;
            }
          }
        }

        // Find items that can be written here
        foreach (AgamaItem item in toWrite) {
          if (!unwritableNames.ContainsKey(item.Name)) {
            writableItems.Add(item);
          }
        }

        // If some items are not writeable, ask the user what to do about it
        if (unwritableItems.Count > 0) {
          var unwritableDescriptions = new List<string>();
          foreach (AgamaItem item in unwritableItems) {
            unwritableDescriptions.Add(item.GetDescriptionDisplayString());
          }
          // The default choice is 1, which is check again. Choice 2 (skip) leaves the loop writing
          // only writableItems. A dialog closed without a choice (-1) cancels, as choice 0 does.
          securityChoice = InteractionRequired("Insufficient security level",
          "The security level on the FlexFit is not high enough to write the following items.  They will not be written successfully.\n" +
          string.Join("\n", unwritableDescriptions.ToArray()), new string[] {"&Cancel write attempt", "Check security level &again", "&Skip these items"}, 1);
          // Choice 0 or -1 abandons the write, choice 1 repeats the loop, and choice 2 continues
          // with writableItems only. With no unwritable items securityChoice stays 0 and the loop
          // ends.
          if (securityChoice <= 0) {
            return false;
          }
        }

      } while (securityChoice == 1);


      // Apply the new items and rule overrides to the current FlexFit data
      backup.PutItems(writableItems, AgamaOp.NullProgressCallback);

      // The override items are put into backup only, so the rule check sees them. They are not in
      // writableItems and are not written.
      backup.PutItems(ruleOverrides[itemDef.Version](Environment), AgamaOp.NullProgressCallback);

      var violatedRules = new List<string>(RulesEngine.CheckRules(backup.GetAllItems()));
      if (violatedRules.Count > 0) {
        // Only answer 0 (Yes) continues, and any other answer abandons the write before anything
        // is sent.
        if (InteractionRequired("Write violates rules", "The write you are attempting to perform will violate some rules on the FlexFit.  If you proceed, the FlexFit will not be able to leave Standby.  Write anyway?\n\n" + string.Join("\n", violatedRules.ToArray()), new string[] {"&Yes", "&No"}, 0) != 0) {
          return false;
        }
      }

      Exception writeException = null;
      var failedWrites = new List<string>();
      bool wantFix = false;
      bool wantTryAgain;

      do {

        wantFix = false;
        wantTryAgain = false;

        WriteWithReadback(writableItems, out writeException, out failedWrites);

        // Handle failures
        if (writeException != null || failedWrites.Count > 0) {
          // Answer 0 repeats the whole write, answer 1 goes to the undo loop, and answer 2 or -1
          // returns false, leaving whatever was written on the device.
          var ignoreOrUndo = 0;
          var options = new string[] {"Try Entire Write &Again", "&Undo The Entire Write", "&Ignore And Continue"};
          if (writeException != null) {
            ignoreOrUndo = InteractionRequired("Error while writing", "An error was encounted while writing to the FlexFit.", options, 0);
          } else if (failedWrites.Count > 0) {
            var failedWriteItems = new List<string>();
            foreach (string itemName in failedWrites) {
              failedWriteItems.Add(itemDef.GetItem(itemName).GetDescriptionDisplayString());
            }
            ignoreOrUndo = InteractionRequired("Some items not written successfully", "The following items failed to write successfully.\n" + string.Join("\n", failedWriteItems.ToArray()), options, 0);
          }
          if (ignoreOrUndo == 0) wantTryAgain = true;
          else if (ignoreOrUndo == 1) wantFix = true;
          else return false;
        }
      } while (wantTryAgain);

      // If undo requested
      if (!wantFix) return true;

      // Undo Loop
      var writtenItems = new List<string>();
      // After an exception failedWrites may be empty, in which case every writable item is
      // restored.
      foreach (AgamaItem item in writableItems) {
        if (failedWrites.IndexOf(item.Name) == -1) writtenItems.Add(item.Name);
      }
      while (wantFix) {
        wantFix = false;

        // Rewrite the backup
        writableItems.Clear();
        writableItems.AddRange(orig.GetItems(writtenItems, AgamaOp.NullProgressCallback));
        NewOperationName("Restoring original data");
        // writtenItems is reused as the out list of failures, so a retry restores only the names
        // that failed last time.
        WriteWithReadback(writableItems, out writeException, out writtenItems);
        if (writeException != null || writtenItems.Count > 0) {
          var writeBackupTryAgain = 0;
          var options = new string[] {"&Yes", "&No"};
          if (writeException != null) {
            writeBackupTryAgain = InteractionRequired("Error while restoring", "An error was encountered while restoring the backup file.  Would you like to try again?", options, 0);
          } else if (writtenItems.Count > 0) {
            writeBackupTryAgain = InteractionRequired("Some items not restored successfully", "The following items failed to restore successfully.  Would you like to try again?\n" + string.Join("\n", writtenItems.ToArray()), options, 0);
          }
          if (writeBackupTryAgain == 0) wantFix = true;
        } else {
          InteractionRequired("Restore complete", "Restore completed successfully", new string[] {"&OK"}, 0);
        }
      }

      // The undo path returns false even after a successful restore, because the new configuration
      // was not applied.
      return false;
    }

    /// <summary>
    /// Writes the items, reads the same names back, and lists every name whose read value is not
    /// Equal to the written one. An exception is caught and returned rather than thrown, and
    /// failedWrites keeps whatever was found before it.
    /// </summary>
    void WriteWithReadback(List<AgamaItem> toWrite, out Exception writeException, out List<string> failedWrites) {
      failedWrites = new List<string>();
      writeException = null;
      try {
        // Write loop
        NewOperationName("Writing new data to FlexFit");
        Connection.PutItems(toWrite, ProgressMade);

        //Readback loop
        var itemNames = new List<string>();
        var items = new Dictionary<string, AgamaItem>();
        foreach (var item in toWrite) {
          itemNames.Add(item.Name);
          items[item.Name] = item;
        }
        NewOperationName("Checking for successful write");
        foreach (var item in Connection.GetItems(itemNames, ProgressMade)) {
          if (!item.Equals(items[item.Name])) failedWrites.Add(item.Name);
        }

      } catch (Exception exception) {
        writeException = exception;
      }
    }
	}
}
