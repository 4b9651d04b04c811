/*
 * Supplies an NSComboBoxCell with its items from a list of strings and completes typed text
 * against that list. It returns the first list entry that starts with the typed text, ignoring
 * case, and selects and scrolls to that entry in the cell.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace NanoConfig
{
    public class LXComboBoxCellDataSource : NSComboBoxCellDataSource
    {
        /// <summary>
        /// Stays null after construction and must be assigned before the cell asks for items, since
        /// every member below reads it directly.
        /// </summary>
        public List<String> List;

        public LXComboBoxCellDataSource()
            : base()
        {
            List = null;
        }

        public override nint ItemCount(NSComboBoxCell comboBox)
        {
            return List.Count;
        }

        public override NSObject ObjectValueForItem(NSComboBoxCell comboBox, nint index)
        {
            return new NSString(List[(int)index]);
        }

        public override void SetValueForKey(NSObject value, NSString key)
        {
            base.SetValueForKey(value, key);
        }

        /// <summary>
        /// Given "ab" and the list ["Alpha", "Abc", "Abd"], this returns "Abc" and selects index 1;
        /// with no match the typed text comes back unchanged.
        /// </summary>
        public override String CompletedString (NSComboBoxCell comboBox, String uncompletedString)
        {
            for(int i = 0; i < List.Count; i++)
            {
                if(List[i].StartsWith(uncompletedString, StringComparison.InvariantCultureIgnoreCase))
                {
                    comboBox.SelectItem(i);
                    comboBox.ScrollItemAtIndexToVisible(i);
                    return List[i];
                }
            }
            return uncompletedString;
        }
    }
}
