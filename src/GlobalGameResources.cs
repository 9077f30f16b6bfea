/*
 * Loads every shared asset up front in the constructor. A ContentManager rooted at Content and
 * built on the game's services fetches textures, models and effects into public fields, and an XML
 * file is deserialised into DamageInfo. Because all loading happens at construction, the object
 * can only be built once those services can supply a graphics device, and callers then read the
 * fields directly. Grouped models sit in fixed-size arrays whose slot order is set here.
 * SetupResources sets the Loaded flag on its first call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using System.Xml;
using System.Xml.Serialization;
using System.IO;

using Microsoft.Xna.Framework.Storage;

namespace PhysCoop
{
    public class GlobalGameResources
    {
        /// <summary>
        /// Size of enemyModels. The constructor fills slots 0 to 11, one per asset, so raising this
        /// leaves the new slots null unless loads are added for them.
        /// </summary>
        public const int ENEMYMODELCOUNT = 12;

        /// <summary>
        /// Public so other code can load through the same manager; XNA's ContentManager caches the
        /// assets it returns by asset name.
        /// </summary>
        public ContentManager Content;
        private Game myGame;

        /// <summary>
        /// Lets the body of SetupResources run only once.
        /// </summary>
        private bool Loaded = false;

        public Effect BackgroundEffect;
        public ParticleSystem2D GGRESParticleSystem2D;


        public Texture2D t_mega;
        public Texture2D t_damageTexture;

        public Model m_player;
        public Model m_player_machinegun;
        public Model m_player_lasergun;
        public Model m_player_rocketlauncher;
        public Model m_player_gaussgun;
        public Model m_player_blaster;
        public Model m_player_shotgun;

        /// <summary>
        /// Four models, stored in the order of their asset-name suffixes 0, 25, 75 and 100.
        /// </summary>
        public Model[] m_player_healthindicator;
        public Model m_player_shield;

        /// <summary>
        /// Three glass models, indexed 0 to 2 in the order of their obstacle asset numbers.
        /// </summary>
        public Model[] m_Windows;

        public Model m_DebugModel;

        public Model m_prj_rocket;

        public Model m_debris_shell;
        public Model m_debris_paper01;
        public Model m_debris_metalparts01;
        public Model m_debris_metalparts02;
        public Model m_debris_metalparts03;

        public Model[] enemyModels;
        /// <summary>
        /// Five slots in load order: the shield, health, star, score and multiplier assets.
        /// </summary>
        public Model[] pickupModels;
        public Model BackgroundMachine;

        /// <summary>
        /// Filled from DamagePositionInfo.xml rather than through the content pipeline.
        /// </summary>
        public DamageInfo DamageInfo;


        public Effect ShadowEffect;
        public Effect StaticShadowEffect;

        public Effect WallEffect;
        public Effect StuffEffect;
        public Effect ShinyStuffEffect;

        public Effect GenericEffect;

        public Effect InstancedGenericEffectXBOX;
        public Effect InstancedShadowEffectXBOX;

        public Effect PointSpriteEffect;
        public Effect BeamEffect;

        public Effect WindowEffect;

        public Effect VISStencilEffect;
        public Effect TransparentEffect;


        public GlobalGameResources(Game game)
        {
            myGame = game;
            // Every asset path below is relative to the Content folder given here.
            Content = new ContentManager(myGame.Services, "Content");

            BackgroundEffect = Content.Load<Effect>("ScreenManagerResources\\BackgroundEffect");
            t_mega = Content.Load<Texture2D>("Textures\\t_mega");
            t_damageTexture = Content.Load<Texture2D>("DamageTexture");

            // Built after t_mega has loaded, because the particle system takes that texture.
            GGRESParticleSystem2D = new ParticleSystem2D(500, t_mega);

            m_player = Content.Load<Model>("Models\\m_player");
            m_player_machinegun = Content.Load<Model>("Models\\m_player_MachineGun");
            m_player_lasergun = Content.Load<Model>("Models\\m_player_LaserGun");
            m_player_rocketlauncher = Content.Load<Model>("Models\\m_player_RocketLauncher");
            m_player_gaussgun = Content.Load<Model>("Models\\m_player_GaussGun");
            m_player_blaster = Content.Load<Model>("Models\\m_player_Blaster");
            m_player_shotgun = Content.Load<Model>("Models\\m_player_Shotgun");

            m_player_healthindicator = new Model[4];
            m_player_healthindicator[0] = Content.Load<Model>("Models\\m_player_healthindicator0");
            m_player_healthindicator[1] = Content.Load<Model>("Models\\m_player_healthindicator25");
            m_player_healthindicator[2] = Content.Load<Model>("Models\\m_player_healthindicator75");
            m_player_healthindicator[3] = Content.Load<Model>("Models\\m_player_healthindicator100");
            m_player_shield = Content.Load<Model>("Models\\m_player_shield");

            enemyModels = new Model[ENEMYMODELCOUNT];
            enemyModels[0] = Content.Load<Model>("Models\\m_enemy_01");
            enemyModels[1] = Content.Load<Model>("Models\\m_enemy_02");
            enemyModels[2] = Content.Load<Model>("Models\\m_enemy_03");
            enemyModels[3] = Content.Load<Model>("Models\\m_enemy_04");
            enemyModels[4] = Content.Load<Model>("Models\\m_enemy_05");
            enemyModels[5] = Content.Load<Model>("Models\\m_enemy_06");
            enemyModels[6] = Content.Load<Model>("Models\\m_enemy_07");
            enemyModels[7] = Content.Load<Model>("Models\\m_enemy_08");
            enemyModels[8] = Content.Load<Model>("Models\\m_enemy_09");
            enemyModels[9] = Content.Load<Model>("Models\\m_enemy_10");
            enemyModels[10] = Content.Load<Model>("Models\\m_enemy_11");
            enemyModels[11] = Content.Load<Model>("Models\\m_enemy_12");
         
            m_DebugModel = Content.Load<Model>("Models\\m_Selector");



            m_prj_rocket = Content.Load<Model>("Models\\m_prj_Rocket");



            m_debris_shell = Content.Load<Model>("Models\\m_Debris_Shell");
            m_debris_paper01 = Content.Load<Model>("Models\\m_Paper01");
            m_debris_metalparts01 = Content.Load<Model>("Models\\m_metalparts01");
            m_debris_metalparts02 = Content.Load<Model>("Models\\m_metalparts02");
            m_debris_metalparts03 = Content.Load<Model>("Models\\m_metalparts03");

            //pickups
            pickupModels = new Model[5];
            pickupModels[0] = Content.Load<Model>("Models\\m_pickup_shield");
            pickupModels[1] = Content.Load<Model>("Models\\m_pickup_health");
            pickupModels[2] = Content.Load<Model>("Models\\m_pickup_star");
            pickupModels[3] = Content.Load<Model>("Models\\m_pickup_score");
            pickupModels[4] = Content.Load<Model>("Models\\m_pickup_multiplier");



            BackgroundMachine = Content.Load<Model>("Models\\m_Background_Machine");

            m_Windows = new Model[3];
            m_Windows[0] = Content.Load<Model>("Models\\m_obst_001_glass");
            m_Windows[1] = Content.Load<Model>("Models\\m_obst_002_glass");
            m_Windows[2] = Content.Load<Model>("Models\\m_obst_003_glass");


            //Load Damage Contacts
            XmlSerializer deserializer = new XmlSerializer(typeof(DamageInfo));
            // Opened from the title's install folder through StorageContainer.TitleLocation;
            // FileMode.Open throws if the file is absent, which aborts the whole constructor.
            FileStream fileStream = new FileStream(Path.Combine(StorageContainer.TitleLocation, "Content", "DamagePositionInfo.xml"), FileMode.Open, FileAccess.Read);
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // A null resolver stops the reader from fetching external entities or DTDs that the
            // XML refers to.
            readerSettings.XmlResolver = null;
            XmlReader xmlReader = XmlReader.Create(fileStream, readerSettings);
            // The cast relies on the serializer being built for DamageInfo above; malformed XML
            // makes Deserialize throw InvalidOperationException.
            this.DamageInfo = (DamageInfo)deserializer.Deserialize(xmlReader);
            fileStream.Close();

            ShadowEffect = Content.Load<Effect>("ShadowEffect");
            StaticShadowEffect = Content.Load<Effect>("StaticShadowEffect");

            WallEffect = Content.Load<Effect>("WallEffect");

            StuffEffect = Content.Load<Effect>("StaticStuffEffect");
            ShinyStuffEffect = Content.Load<Effect>("StaticShinyEffect");


            GenericEffect = Content.Load<Effect>("GenericEffect");

            // Both XBOX-suffixed effects load on every platform, because these loads are
            // unconditional.
            InstancedGenericEffectXBOX = Content.Load<Effect>("InstancedGenericEffectXBOX");
            InstancedShadowEffectXBOX = Content.Load<Effect>("InstancedShadowEffectXBOX");
            PointSpriteEffect = Content.Load<Effect>("PointSprites");

            BeamEffect = Content.Load<Effect>("BeamEffect");

            WindowEffect = Content.Load<Effect>("WindowEffect");

            VISStencilEffect = Content.Load<Effect>("VISStencilEffect");
            TransparentEffect = Content.Load<Effect>("TransparentEffect");
        }

        public void SetupResources()
        {
            // Once Loaded is set, later calls skip the block.
            if (!Loaded)
            {

                Loaded = true;
            }
        }
    }
}
