/*
 * Enumerates sequences of zones, one per task slot, and stores each sequence as a row of Table.
 * List holds the candidate zones. MakeNormal or MakeRandom walk it recursively, writing into the
 * working row Table[ListCnt - 1], and call Add at the end of each branch to freeze that row and
 * start a copy of it. Rows before ListCnt are finished; RemoveNull drops rows ending in null and
 * Compress keeps only the longest ones. MaxComb caps the number of rows, and Cancel lets
 * MakeRandom stop early.
 */
using System;
using System.Collections.Generic;

namespace SeeYouStructure
{
    /// <summary>
    /// One candidate zone. Ind is the owner task's point index, Style marks finishes, and
    /// MakeNormal lets a zone follow another only if its OutInd exceeds that one's InInd.
    /// </summary>
    public class Zone
    {
        public bool IsNear;
        public int Ind;
        public int InInd;
        public int OutInd;
        public TaskPointStyle Style;
    }

    public class ZoneTable : ISettingsClient
    {
        #region variables

        // Maximum number of COmbinations allowed
        private int MaxComb;
        private Task Owner;
        private bool CanAdd;
        public bool Cancel;
        /// <summary>
        /// Number of slots in each row of Table.
        /// </summary>
        private int MaxNum;
        public List<List<Zone>> Table;
        public List<Zone> List;
        public int ListCnt;
        /// <summary>
        /// mPt limits the slots filled by MakeRandom, and the first bPt slots must hold the zone of
        /// their own point index.
        /// </summary>
        public int mPt;
        public int bPt;
        public int aPt;
        public int lPt;

        #endregion variables

        #region Settings

        public void ReloadSettings(ISettings sender)
        {
            MaxComb = (int)sender.Member("MaxComb");
        }

        public void SetDefaultSettings()
        {
            MaxComb = 10000;
        }

        #endregion Settings

        #region table operations

        private ZoneTable()
        {
        }

        /// <summary>
        /// Row 0 starts as the working row with AMaxNum null slots, and ListCnt is 1. CanAdd is
        /// false, so Add does nothing until a zone has been placed.
        /// </summary>
        public ZoneTable(int AMaxNum, Task AOwner)
        {
            SetDefaultSettings();
            Owner = AOwner;
            MaxNum = AMaxNum;
            List = new List<Zone>();
            Table = new List<List<Zone>>();
            Table.Add(new List<Zone>());
            for (int i = 0; i < AMaxNum; i++)
            {
                Table[0].Add(new Zone());
                Table[0][i] = null;
            }
            ListCnt = 1;
            CanAdd = false;
        }

        /// <summary>
        /// Freezes the working row at Inum slots and copies it into a new working row. When Table
        /// runs out of rows it grows to ListCnt * 2 rows of MaxNum nulls. Clearing CanAdd makes
        /// each branch end store one row rather than one per recursion level.
        /// </summary>
        public void Add(int Inum)
        {
            if (!CanAdd)
            {
                return;
            }
            CanAdd = false;
            while (Table[ListCnt - 1].Count != Inum)
            {
                Table[ListCnt - 1].RemoveAt(Table[ListCnt - 1].Count - 1);
            }
            if (ListCnt >= Table.Count)
            {
                for (int i = Table.Count; i < (ListCnt * 2); i++)
                {
                    List<Zone> l = new List<Zone>();
                    for (int j = 0; j < MaxNum; j++)
                    {
                        l.Add(null);
                    }
                    Table.Add(l);
                }
            }
            for (int i = 0; i < Table[ListCnt - 1].Count; i++)
            {
                Table[ListCnt][i] = Table[ListCnt - 1][i];
            }
            ListCnt++;
            // More than MaxComb rows (10000 by default) throws and stops the search.
            if (ListCnt > MaxComb)
            {
                throw new Exception("Too many posibilites. Calculation will take too long.");
            }
        }

        /// <summary>
        /// Rows after ListCnt are spare, so removing one of them leaves the count of finished rows
        /// unchanged.
        /// </summary>
        public void Delete(int Ind)
        {
            Table.RemoveAt(Ind);
            if (Ind < ListCnt)
            {
                ListCnt--;
            }
        }

        /// <summary>
        /// Walks backwards so that a removal does not shift rows still to be checked. A row whose
        /// last slot is null was never filled to its end.
        /// </summary>
        public void RemoveNull()
        {
            for (int i = Table.Count - 1; i >= 0; i--)
            {
                if (Table[i][Table[i].Count - 1] == null)
                {
                    Delete(i);
                }
            }
        }

        /// <summary>
        /// List must be ordered by Ind, because the scan stops at the first zone beyond slot szi. A
        /// zone for szi is accepted when its OutInd is greater than cii, the InInd of the zone in
        /// the previous slot.
        /// </summary>
        public void MakeNormal(int szi, int si, int cii)
        {
            while (si < List.Count)
            {
                if (List[si].Ind > szi)
                {
                    break;
                }
                if ((List[si].Ind == szi) && (List[si].OutInd > cii))
                {
                    CanAdd = true;
                    Table[ListCnt - 1][szi] = List[si];
                    MakeNormal(szi + 1, si + 1, List[si].InInd);
                }
                si++;
            }
            Add(szi);
        }

        public void MakeRandom(int szi, int si, int cii)
        {
            while (si < List.Count)
            {
                if (Cancel)
                {
                    return;
                }
                if (szi >= mPt)
                {
                    break;
                }
                // Slots before bPt take their own point's zone, and later slots take any zone from
                // bPt on. A zone must also differ in place from the zone in the previous slot, and
                // from the one two slots back unless it is a finish.
                if ((szi < bPt) ? (List[si].Ind == szi) : (List[si].Ind >= bPt))
                {
                    if ((szi == 0)
                        || (MakeRandom_isDiff(Table[ListCnt - 1][szi - 1].Ind, List[si].Ind)
                        && ((szi < 2)
                            || MakeRandom_isDiff(Table[ListCnt - 1][szi - 2].Ind, List[si].Ind)
                            || (List[si].Style == TaskPointStyle.Finish))))
                    {
                        CanAdd = true;
                        Table[ListCnt - 1][szi] = List[si];
                        MakeRandom(szi + 1, si + 1, List[si].InInd);
                    }
                }
                si++;
            }
            Add(szi);
        }

        /// <summary>
        /// The same index, or the same mid coordinates, count as the same place.
        /// </summary>
        public bool MakeRandom_isDiff(int i1, int i2)
        {
            bool result = false;
            if (i1 != i2)
            {
                ITaskPoint tp1 = Owner[i1];
                ITaskPoint tp2 = Owner[i2];
                result = tp1.CalculateLatitude(TaskPointDir.Mid) != tp2.CalculateLatitude(TaskPointDir.Mid) || tp1.CalculateLongitude(TaskPointDir.Mid) != tp2.CalculateLongitude(TaskPointDir.Mid);
            }
            return result;
        }

        /// <summary>
        /// Keeps only the rows of maximum length, then orders them by the first zone's InInd,
        /// highest first. For example, finished rows of lengths 5, 5 and 4 leave the two rows of 5.
        /// List.Sort is not stable, so rows that compare equal may swap.
        /// </summary>
        public void Compress()
        {
            int i;
            int j;

            if (ListCnt < 2)
            {
                return;
            }

            Table.Sort(
            delegate(List<Zone> item1, List<Zone> item2)
            {
                return item2.Count.CompareTo(item1.Count);
            }
            );

            int ii = Table[0].Count;

            // Stops at the first shorter row; everything from there on, including spare rows, is
            // removed.
            for (i = 0; i < ListCnt; i++)
            {
                if (Table[i].Count < ii)
                {
                    break;
                }
            }

            for (j = Table.Count - 1; j >= i; j--)
            {
                Table.RemoveAt(j);
            }
            ListCnt = Table.Count;

            if (ii > 0)
            {
                Table.Sort(
                   delegate(List<Zone> item1, List<Zone> item2)
                   {
                       return item2[0].InInd.CompareTo(item1[0].InInd);
                   }
                );
            }
        }

        #endregion table operations
    }
}
