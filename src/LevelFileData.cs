/*
 * Holds the XML-serialized description of a level, made up of rooms, path-finding areas, exits
 * between them and static lights, together with runtime-only GPU buffers and vertex data marked
 * XmlIgnore so they are rebuilt after loading. Rooms carry per-direction wall lists, windows,
 * props, obstacles and hit boxes, and pack wall damage counters four to a Vector4. Areas hold
 * danger values that spread to neighbouring areas through their exits and fade over time, plus
 * cost fields that path searches fill in and sort by. The two vertex structs describe the byte
 * layouts that wall and prop geometry are uploaded with.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;
#endregion //Using Statements
namespace PhysCoop
{
	public class LevelFileData
	{
		#region Variables

		/// <summary>
		/// Used as the modulus in IncreaseSectionDamage, so the damage tile it returns stays in the
		/// range 0 to 63.
		/// </summary>
		[XmlIgnore]
		public const int MAXDAMAGETILES = 64;

		#region Object declarations
		[XmlIgnore]
		public VertexDeclaration WallVertexDeclaration;
		[XmlIgnore]
		public VertexDeclaration StuffVertexDeclaration;
		[XmlIgnore]
		public VertexDeclaration WindowsVertexDeclaration;

		/// <summary>
		/// These four lists are what the serializer writes; every member marked XmlIgnore here has
		/// to be recreated in code after loading.
		/// </summary>
		public List<Room> RoomList = new List<Room>();
		public List<Area> AreaList = new List<Area>();
		public List<Exit> ExitList = new List<Exit>();
		public List<Light> StaticLights = new List<Light>();


		[XmlIgnore]
		public VertexBuffer LevelStuffVertexBuffer;
		[XmlIgnore]
		public IndexBuffer LevelStuffIndexBuffer;

		[XmlIgnore]
		public VertexBuffer LevelShinyVertexBuffer;
		[XmlIgnore]
		public IndexBuffer LevelShinyIndexBuffer;

		[XmlIgnore]
		public VertexPositionTransparency[] CPUWindowVertices;
		#endregion
		#endregion

		#region Room Class
		public class Room
		{
			/// <summary>
			/// The side of a room on X and Z.
			/// </summary>
			public const int WORLDROOMSIZE = 1024;
			/// <summary>
			/// Every wall list, window list and prop list in a room is serialized; PreData and the
			/// GPU buffers are not.
			/// </summary>
			public List<Dark> DarkAreas = new List<Dark>();
			[XmlIgnore]
			public PrecalculatedData PreData;
			public List<Floor> Floors = new List<Floor>();
			public List<Wall> EastWalls = new List<Wall>();
			public List<Wall> NorthWalls = new List<Wall>();
			public List<Wall> WestWalls = new List<Wall>();
			public List<Wall> SouthWalls = new List<Wall>();
			public List<Window> WestEastWindow = new List<Window>();
			public List<Window> NorthSouthWindow = new List<Window>();
			public List<Stuff> StuffList = new List<Stuff>();
			public List<Obstacle> Obstacles = new List<Obstacle>();
			public List<HitBox> HitBoxes = new List<HitBox>();


			public Vector3 RoomPos;

			public Rectangle RoomBoundingBox;
			public Vector2 RoomPlayerStart;
			public BoundingBox BoundingBox;

			/// <summary>
			/// Each Vector4 packs the damage counters of four wall sections, one per component;
			/// section i lives in element i / 4, component i % 4.
			/// </summary>
			public Vector4[] WallSectionDamageTile;

			[XmlIgnore]
			public VertexBuffer WallVertexBuffer;
			[XmlIgnore]
			public IndexBuffer WallIndexBuffer;

			[XmlIgnore]
			public AABB2D AABB;
			[XmlIgnore]
			public int TotalVISWallVertices;

			/// <summary>
			/// Derives the room's extents from its corner. Example: pos (2048, 0, 1024) gives a
			/// 1024 by 1024 rectangle at (2048, 1024) on the XZ plane, a box rising 128 units above
			/// pos, and a player start at that same corner.
			/// </summary>
			public Room(Vector3 pos)
			{
				RoomPos = pos;
				RoomBoundingBox = new Rectangle((int)pos.X, (int)pos.Z, WORLDROOMSIZE, WORLDROOMSIZE);
				RoomPlayerStart = new Vector2(RoomPos.X, RoomPos.Z);
				BoundingBox = new BoundingBox(RoomPos, RoomPos + new Vector3(WORLDROOMSIZE, 128, WORLDROOMSIZE));
			}

			/// <summary>
			/// Bumps one section's counter and returns it wrapped by MAXDAMAGETILES. Example: index
			/// 6 selects element 1, component Z; if Z was 63 it becomes 64 and 0 is returned. A
			/// negative index yields a negative remainder, matches no case and reaches the throw.
			/// </summary>
			public int IncreaseSectionDamage(int index)
			{
				switch (index % 4)
				{
					case 0:
						WallSectionDamageTile[index / 4].X += 1;
						return (int)WallSectionDamageTile[index / 4].X % MAXDAMAGETILES;
					case 1:
						WallSectionDamageTile[index / 4].Y += 1;
						return (int)WallSectionDamageTile[index / 4].Y % MAXDAMAGETILES;
					case 2:
						WallSectionDamageTile[index / 4].Z += 1;
						return (int)WallSectionDamageTile[index / 4].Z % MAXDAMAGETILES;
					case 3:
						WallSectionDamageTile[index / 4].W += 1;
						return (int)WallSectionDamageTile[index / 4].W % MAXDAMAGETILES;
				}
				throw (new Exception("Wall Index Error"));
			}

			/// <summary>
			/// Parameterless constructor required by XmlSerializer; it leaves the bounds and
			/// position at their defaults.
			/// </summary>
			public Room() { }

			/// <summary>
			/// The single-letter element names keep the serialized level file short.
			/// </summary>
			public class Wall
			{
				[XmlElement(ElementName = "a")]
				public AABB2D AABB;
				public List<WallSection> WallSections = new List<WallSection>();

				[XmlElement(ElementName = "n")]
				public bool IsFacingNorth = false;
				[XmlElement(ElementName = "s")]
				public bool IsFacingSouth = false;
				[XmlElement(ElementName = "w")]
				public bool IsFacingWest = false;
				[XmlElement(ElementName = "e")]
				public bool IsFacingEast = false;

				public class WallSection
				{
					[XmlElement(ElementName = "s")]
					public int WallSectionIndex;
					[XmlElement(ElementName = "d")]
					public int WallDamageYTile;
					[XmlElement(ElementName = "i")]
					public int ModelId = 1;
				}
			}

			public class Window
			{
				[XmlElement(ElementName = "P")]
				public Vector3 ModelPosition;
				[XmlElement(ElementName = "R")]
				public float ModelRotation;

				[XmlElement(ElementName = "a")]
				public AABB2D AABB;

				[XmlElement(ElementName = "ns")]
				public bool IsNorthSouth;

				[XmlElement(ElementName = "d")]
				public bool IsDestroyed;

				[XmlElement(ElementName = "i")]
				public int ModelId = 1;

				/// <summary>
				/// Has no XmlElement attribute, so it is serialized under its own field name.
				/// </summary>
				public int StartVertex = 0;
			}

			public class Stuff
			{
				[XmlElement(ElementName = "P")]
				public Vector3 ModelPosition;
				[XmlElement(ElementName = "R")]
				public float ModelRotation = 0;

				[XmlElement(ElementName = "i")]
				public int ModelId = 1;
			}

			public class Obstacle
			{
				[XmlElement(ElementName = "a")]
				public AABB2D AABB;
				/// <summary>
				/// Not serialized; obstacle hit areas have to be filled in after loading.
				/// </summary>
				[XmlIgnore]
				public List<HitBox> HitAreas = new List<HitBox>();
			}

			public class Dark
			{
				[XmlElement(ElementName = "a")]
				public AABB2D AABB;
			}

			public class Floor
			{
				[XmlElement(ElementName = "a")]
				public AABB2D AABB;

				[XmlElement(ElementName = "u")]
				public int U;
				[XmlElement(ElementName = "v")]
				public int V;
			}
		}
		#endregion //Room Class

		#region Area Class
		public class Area
		{
			/// <summary>
			/// Constants are never written by XmlSerializer, so these attributes have no effect.
			/// </summary>
			[XmlIgnore]
			public const int DANGERMULTIPLIER = 1000;    // the smaller this number, the more pronounced the effect of danger is on path-finding
			[XmlIgnore]
			public const int MAXDANGER = 600000;        // never let danger go past this value
			[XmlIgnore]
			public const int DANGERFADE = 30000;        // how quickly does danger fade from an area

			[XmlElement(ElementName = "a")]
			public AABB2D AABB;
			[XmlIgnore]
			public List<Exit> MyExits;

			/// <summary>
			/// Runtime danger value, kept between 0 and MAXDANGER by IncreaseDanger and FadeDanger.
			/// </summary>
			[XmlIgnore]
			public int TemporaryDanger;
			[XmlIgnore]
			public List<ShootingLocation> ShootingLocations;
			/// <summary>
			/// Parent and the three cost fields are scratch values for a path search;
			/// LowestTotalCostComparer orders areas by TotalCost.
			/// </summary>
			[XmlIgnore]
			public Area Parent;
			[XmlIgnore]
			public int CostFromStart;
			[XmlIgnore]
			public int CostToGoal;
			[XmlIgnore]
			public int TotalCost;

			/// <summary>
			/// Adds amount to this area and a quarter of it, truncated, to each area reached
			/// through MyExits, capping all of them at MAXDANGER. Example: 1000 adds 250 to each
			/// neighbour, while 3 adds 0. MyExits is not serialized and must be populated before
			/// this is called.
			/// </summary>
			public void IncreaseDanger(int amount)
			{
				TemporaryDanger += amount;
				if (TemporaryDanger > MAXDANGER) TemporaryDanger = MAXDANGER;
				foreach (Exit exit in MyExits)
				{
					exit.ToArea.TemporaryDanger += (int)(amount * 0.25f);
					if (exit.ToArea.TemporaryDanger > MAXDANGER) exit.ToArea.TemporaryDanger = MAXDANGER;
				}
			}

			/// <summary>
			/// Lowers danger by DANGERFADE and floors it at zero; an area at MAXDANGER reaches zero
			/// after 20 calls.
			/// </summary>
			public void FadeDanger()
			{
				TemporaryDanger -= DANGERFADE;
				if (TemporaryDanger < 0) TemporaryDanger = 0;
			}

			public Area() { }

			/// <summary>
			/// Ascending order, so after sorting the cheapest area comes first.
			/// </summary>
			public class LowestTotalCostComparer : IComparer<Area>
			{
				public int Compare(Area area1, Area area2)
				{
					// sort from low to high

					return area1.TotalCost.CompareTo(area2.TotalCost);
				}
			}
		}
		/// <summary>
		/// Only the endpoints A and B are serialized; the target area and move cost are linked up
		/// at runtime.
		/// </summary>
		public class Exit
		{
			public Vector2 A;
			public Vector2 B;

			[XmlIgnore]
			public Area ToArea;
			[XmlIgnore]
			public int MoveCost;
		}

		public class ShootingLocation
		{
			[XmlIgnore]
			public Area LocationArea;
			[XmlIgnore]
			public float Range;

			/// <summary>
			/// The operands are swapped so a sort puts the longest range first.
			/// </summary>
			public class RangeComparer : IComparer<ShootingLocation>
			{
				public int Compare(ShootingLocation loc1, ShootingLocation loc2)
				{
					// sort from high to low

					return loc2.Range.CompareTo(loc1.Range);
				}
			}
		}
		#endregion //Area Class

		#region Light Class
		public class Light
		{
			[XmlElement(ElementName = "i")]
			public Vector4 Info; //x is xpos, y is ypos, z is luminence, w is radius
		}
		#endregion //Light Class

		#region Hitbox Class
		public class HitBox
		{
			[XmlElement(ElementName = "s")]
			public float Surface;
			[XmlElement(ElementName = "a")]
			public AABB2D AABB;
			[XmlElement(ElementName = "t")]
			public int HitType;

			public HitBox() { }
		}
		#endregion //Hitbox Class

		/// <summary>
		/// Per-room CPU-side vertex and index lists for walls, props, shiny props and windows, held
		/// in Room.PreData and therefore never serialized.
		/// </summary>
		public class PrecalculatedData
		{
			public List<WallVertexFormat> walls_V = new List<WallVertexFormat>();
			public List<int>    walls_I = new List<int>();

			public List<StuffVertexFormat> stuff_V = new List<StuffVertexFormat>();
			public List<int>    stuff_I = new List<int>();

			public List<StuffVertexFormat> shiny_V = new List<StuffVertexFormat>();
			public List<int>    shiny_I = new List<int>();

			public List<VertexPositionTransparency> win_V = new List<VertexPositionTransparency>();
		}
	}
	/// <summary>
	/// 48 bytes per vertex: position 12, normal 12, texture coordinates 16 and info data 8.
	/// </summary>
	public struct WallVertexFormat
	{
		public Vector3 Position; // 12 bytes
		public Vector3 Normal;   // 12 bytes
		public Vector4 TextureCoordinates; //4 * 4 = 16
		public Vector2 InfoData; // 8 bytes, x = StaticLightning, Y = WallSectionIndex

		/// <summary>
		/// The parameters arrive as section index then lighting, but are stored as X = lighting, Y
		/// = section index, matching the field comment.
		/// </summary>
		public WallVertexFormat(Vector3 position, Vector3 normal, Vector4 textureCoordinates, float wallSectionIndex, float staticLightning)
		{
			Position = position;
			Normal = normal;
			TextureCoordinates = textureCoordinates;
			InfoData = new Vector2(staticLightning, wallSectionIndex);
		}

		/// <summary>
		/// Offsets 0, 12, 24 and 40 follow the field order; InfoData is exposed to shaders as
		/// texture coordinate channel 1.
		/// </summary>
		public static readonly VertexElement[] VertexElements =
		{
			new VertexElement(
				0, // stream 0
				0, // no offset
				VertexElementFormat.Vector3,
				VertexElementMethod.Default,
				VertexElementUsage.Position, 0),
            new VertexElement(
                0, // stream 0
                12, // next element is offset 12 bytes into the current vertex
                VertexElementFormat.Vector3,
                VertexElementMethod.Default,
                VertexElementUsage.Normal, 0),
			new VertexElement(
				0, // stream 0
				24, // offset 24 because size of element 1 and 2, which are three floats each, XNA floats are 4 bytes
				VertexElementFormat.Vector4,
				VertexElementMethod.Default,
				VertexElementUsage.TextureCoordinate,0),
			 new VertexElement(
				0, // stream 0
                40, // offset 40, which is the size of element 0, 1 and 2; which means 10 floats at 4 bytes each
				VertexElementFormat.Vector2,
				VertexElementMethod.Default,
				VertexElementUsage.TextureCoordinate,1)
		};

		/// <summary>
		/// 3 + 3 + 4 + 2 floats is 12 floats, or 48 bytes, matching the last element's offset 40
		/// plus its 8 bytes.
		/// </summary>
		public static readonly int SizeInBytes = sizeof(float) * 3 + sizeof(float) * 3 + sizeof(float) * 4 + sizeof(float) * 2;
	}

	/// <summary>
	/// 36 bytes per vertex: position 12, normal 12, texture coordinates 8 and a single lighting
	/// float 4.
	/// </summary>
	public struct StuffVertexFormat
	{
		public Vector3 Position; // 12 bytes
		public Vector3 Normal;   // 12 bytes
		public Vector2 TextureCoordinates; //2 * 4 = 8
		public float InfoData; // 4 bytes, x = StaticLightning

		public StuffVertexFormat(Vector3 position, Vector3 normal, Vector2 textureCoordinates, float staticLightning)
		{
			Position = position;
			Normal = normal;
			TextureCoordinates = textureCoordinates;
			InfoData = staticLightning;
		}

		/// <summary>
		/// Offsets 0, 12, 24 and 32; the lighting float is texture coordinate channel 1 in Single
		/// format.
		/// </summary>
		public static readonly VertexElement[] VertexElements =
		{
			new VertexElement(
				0, // stream 0
				0, // no offset
				VertexElementFormat.Vector3,
				VertexElementMethod.Default,
				VertexElementUsage.Position, 0),
            new VertexElement(
                0, // stream 0
                12, // next element is offset 12 bytes into the current vertex
                VertexElementFormat.Vector3,
                VertexElementMethod.Default,
                VertexElementUsage.Normal, 0),
			new VertexElement(
				0, // stream 0
				24, // next element is offset 24 bytes into the current vertex
				VertexElementFormat.Vector2,
				VertexElementMethod.Default,
				VertexElementUsage.TextureCoordinate,0),
			new VertexElement(
				0, // stream 0
				32, // next element is offset 32 bytes into the current vertex
				VertexElementFormat.Single,
				VertexElementMethod.Default,
				VertexElementUsage.TextureCoordinate,1)
		};

		/// <summary>
		/// 3 + 3 + 2 + 1 floats is 9 floats, or 36 bytes.
		/// </summary>
		public static readonly int SizeInBytes = sizeof(float) * 3 + sizeof(float) * 3 + sizeof(float) * 2 + sizeof(float);
	}
}
