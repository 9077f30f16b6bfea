/*
 * Holds the fixed list of five selectable maps and reorders it in place by id, name or difficulty.
 * Each sort method builds a new comparer and passes it to List.Sort on Maps.
 */
using System;
using System.Collections.Generic;

namespace PhysCoop
{
    public class MapContainer
    {
        public List<MapItem> Maps = new List<MapItem>();
        /// <summary>
        /// The sort methods do not adjust this index, so after a sort it may refer to a different
        /// map.
        /// </summary>
        public int ListMapIndex = 0;

        public MapContainer()
        {
            // Every entry starts with difficulty 1 and an empty description, and only the first
            // one is not locked on trial.
            Maps.Add(new MapItem(1, "Science Lab", 1, false, ""));
            Maps.Add(new MapItem(2, "Bio Engineering", 1, true, ""));
            Maps.Add(new MapItem(3, "Sector 4", 1, true, ""));
            Maps.Add(new MapItem(4, "D-Facility", 1, true, ""));
            Maps.Add(new MapItem(5, "Beta Systems Lab", 1, true, ""));
        }

        private class MapIndexComparer : IComparer<MapItem>
        {
            
            public int Compare(MapItem map1, MapItem map2)
            {
                return map1.Id.CompareTo(map2.Id);
            }
        }
        /// <summary>
        /// Uses string.CompareTo, which is culture-sensitive; a null Name on the first argument
        /// throws.
        /// </summary>
        private class MapNameComparer : IComparer<MapItem>
        {
            public int Compare(MapItem map1, MapItem map2)
            {
                return map1.Name.CompareTo(map2.Name);
            }
        }
        /// <summary>
        /// Orders by Difficulty and breaks ties by Id. Since all five maps share difficulty 1,
        /// SortByDifficulty currently gives the same order as SortByIndex.
        /// </summary>
        private class MapDifficultyComparer : IComparer<MapItem>
        {
            public int Compare(MapItem map1, MapItem map2)
            {
                if (map1.Difficulty == map2.Difficulty)
                    return map1.Id.CompareTo(map2.Id);
                else
                    return map1.Difficulty.CompareTo(map2.Difficulty);
            }
        }
        public void SortByIndex()
        {
            Maps.Sort(new MapIndexComparer());
        }
        public void SortByDifficulty()
        {
            Maps.Sort(new MapDifficultyComparer());
        }
        public void SortByName()
        {
            // For the current names this gives Beta Systems Lab, Bio Engineering, D-Facility,
            // Science Lab, Sector 4.
            Maps.Sort(new MapNameComparer());
        }


        /// <summary>
        /// Plain data record for one map, with public fields set only by the constructor.
        /// </summary>
        public class MapItem
        {
            public int Id;
            public string Name;
            public int Difficulty;
            public bool LockedOnTrial;
            public string Description;

            public MapItem(int id, string name, int difficulty, bool lockedOnTrial, string description)
            {
                Id = id;
                Name = name;
                Difficulty = difficulty;
                LockedOnTrial = lockedOnTrial;
                Description = description;
            }
        }
    }
}
