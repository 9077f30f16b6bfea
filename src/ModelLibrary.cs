/*
 * Loads all the wall, obstacle, window and floor models from the Content\Models folder in the
 * constructor. It files them in public dictionaries keyed by small integer ids that start at 1.
 * Wall entries also carry a uTile value, and each obstacle id has a matching flag in
 * StuffShininess. Because all loading happens in the constructor, creating a ModelLibrary blocks
 * until every asset is read, and a missing asset makes ContentManager.Load throw.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace PhysCoop
{
    public class ModelLibrary
    {
        #region Public Fields

        public ContentManager LibraryContent;

        public Model Floor;

        /// <summary>
        /// Wall ids run from 1 to 17.
        /// </summary>
        public Dictionary<int, ModelPartInfo> WallParts = new Dictionary<int, ModelPartInfo>();
        public Dictionary<int, ModelPartInfo> StuffParts = new Dictionary<int, ModelPartInfo>();
        /// <summary>
        /// Uses the same ids as StuffParts, 1 to 14, and is filled alongside it, so any StuffParts
        /// key also finds a flag here.
        /// </summary>
        public Dictionary<int, bool> StuffShininess = new Dictionary<int, bool>();
        /// <summary>
        /// Window ids run from 1 to 3 in a separate dictionary, so the same number can name both an
        /// obstacle and a window.
        /// </summary>
        public Dictionary<int, ModelPartInfo> WindowParts = new Dictionary<int, ModelPartInfo>();

        #endregion

        /// <summary>
        /// Pairs a loaded Model with a uTile integer. The one-argument constructor leaves uTile at
        /// 0, which is the value every stuff and window part gets.
        /// </summary>
        public class ModelPartInfo
        {
            public Model myModel;

            public int uTile = 0;

            public ModelPartInfo(Model model)
            {
                myModel = model;
            }

            public ModelPartInfo(Model model, int u)
            {
                myModel = model;
                uTile = u;
            }
        }

        /// <summary>
        /// Constructor loads all models and sorts them into modelparts
        /// </summary>
        public ModelLibrary(Game game)
        {
            // The manager is rooted at Content\Models, so the asset names below are relative to
            // that folder.
            LibraryContent = new ContentManager(game.Services, @"Content\Models");

            Model m;

            m = LibraryContent.Load<Model>("m_wall_001a");
            // Each wall's uTile is its id minus one, so id 1 holds 0 and id 17 holds 16.
            WallParts.Add(1, new ModelPartInfo(m, 0));

            m = LibraryContent.Load<Model>("m_wall_002a");
            WallParts.Add(2, new ModelPartInfo(m, 1));

            m = LibraryContent.Load<Model>("m_wall_003a");
            WallParts.Add(3, new ModelPartInfo(m, 2));

            m = LibraryContent.Load<Model>("m_wall_003b");
            WallParts.Add(4, new ModelPartInfo(m, 3));

            m = LibraryContent.Load<Model>("m_wall_003c");
            WallParts.Add(5, new ModelPartInfo(m, 4));

            m = LibraryContent.Load<Model>("m_wall_003d");
            WallParts.Add(6, new ModelPartInfo(m, 5));

            m = LibraryContent.Load<Model>("m_wall_004a");
            WallParts.Add(7, new ModelPartInfo(m, 6));

            m = LibraryContent.Load<Model>("m_wall_004b");
            WallParts.Add(8, new ModelPartInfo(m, 7));

            m = LibraryContent.Load<Model>("m_wall_004c");
            WallParts.Add(9, new ModelPartInfo(m, 8));

            m = LibraryContent.Load<Model>("m_wall_004d");
            WallParts.Add(10, new ModelPartInfo(m, 9));

            m = LibraryContent.Load<Model>("m_wall_004e");
            WallParts.Add(11, new ModelPartInfo(m, 10));

            m = LibraryContent.Load<Model>("m_wall_005a");
            WallParts.Add(12, new ModelPartInfo(m, 11));

            m = LibraryContent.Load<Model>("m_wall_drawers1");
            WallParts.Add(13, new ModelPartInfo(m, 12));

            m = LibraryContent.Load<Model>("m_wall_bigpipe");
            WallParts.Add(14, new ModelPartInfo(m, 13));

            // These three assets use a different naming pattern but are stored the same way, as
            // ids 15 to 17.
            m = LibraryContent.Load<Model>(@"Wall_CurveIn01");
            WallParts.Add(15, new ModelPartInfo(m, 14));

            m = LibraryContent.Load<Model>(@"Wall_CurveIn02");
            WallParts.Add(16, new ModelPartInfo(m, 15));

            m = LibraryContent.Load<Model>("Wall_Pillar01");
            WallParts.Add(17, new ModelPartInfo(m, 16));

            // Stuff

            m = LibraryContent.Load<Model>("m_obst_001");
            // Dictionary.Add throws on a repeated key, so each id here must be new. The shininess
            // flag for the same id is added right after it.
            StuffParts.Add(1, new ModelPartInfo(m));
            StuffShininess.Add(1, true);

            m = LibraryContent.Load<Model>("m_obst_002");
            StuffParts.Add(2, new ModelPartInfo(m));
            StuffShininess.Add(2, true);

            m = LibraryContent.Load<Model>("m_obst_003");
            StuffParts.Add(3, new ModelPartInfo(m));
            StuffShininess.Add(3, true);

            // The table models, ids 4 to 10, are flagged not shiny; ids 1 to 3 and 11 to 14 are
            // flagged shiny.
            m = LibraryContent.Load<Model>("m_Table01");
            StuffParts.Add(4, new ModelPartInfo(m));
            StuffShininess.Add(4, false);

            m = LibraryContent.Load<Model>("m_Table02");
            StuffParts.Add(5, new ModelPartInfo(m));
            StuffShininess.Add(5, false);

            m = LibraryContent.Load<Model>("m_Table03");
            StuffParts.Add(6, new ModelPartInfo(m));
            StuffShininess.Add(6, false);

            m = LibraryContent.Load<Model>("m_Table04");
            StuffParts.Add(7, new ModelPartInfo(m));
            StuffShininess.Add(7, false);

            m = LibraryContent.Load<Model>("m_Table05");
            StuffParts.Add(8, new ModelPartInfo(m));
            StuffShininess.Add(8, false);

            m = LibraryContent.Load<Model>("m_Table06");
            StuffParts.Add(9, new ModelPartInfo(m));
            StuffShininess.Add(9, false);

            m = LibraryContent.Load<Model>("m_Table07");
            StuffParts.Add(10, new ModelPartInfo(m));
            StuffShininess.Add(10, false);

            m = LibraryContent.Load<Model>("m_storage");
            StuffParts.Add(11, new ModelPartInfo(m));
            StuffShininess.Add(11, true);

            m = LibraryContent.Load<Model>("m_storage_boxes01");
            StuffParts.Add(12, new ModelPartInfo(m));
            StuffShininess.Add(12, true);

            m = LibraryContent.Load<Model>("m_storage_boxes02");
            StuffParts.Add(13, new ModelPartInfo(m));
            StuffShininess.Add(13, true);

            m = LibraryContent.Load<Model>("m_specialfloor01");
            StuffParts.Add(14, new ModelPartInfo(m));
            StuffShininess.Add(14, true);

            // Wall Windows

            m = LibraryContent.Load<Model>("m_obst_001_glass");
            WindowParts.Add(1, new ModelPartInfo(m));

            m = LibraryContent.Load<Model>("m_obst_002_glass");
            WindowParts.Add(2, new ModelPartInfo(m));

            m = LibraryContent.Load<Model>("m_obst_003_glass");
            WindowParts.Add(3, new ModelPartInfo(m));

            // Floors

            Floor = LibraryContent.Load<Model>("m_big_floor");
        }
    }
}
