/*
 * Holds per-game and per-player score counts with display strings made from them; callers set the
 * numbers, then call CreateStrings so the strings match.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PhysCoop
{
	/// <summary>
	/// Contains game statistics such as enemies destroyed or player 
	/// score.
	/// </summary>
	public class Statistics
	{
		// The window headline message and the
		// different statistic strings.
		public string TitleMessage;
		/// <summary>
		/// Each number pairs with a string filled by CreateStrings and a bool flag that starts
		/// true.
		/// </summary>
		public int LastHiScore = 0;
		public string LastHiScoreString;
		public bool f_LastHiscore = true;
		public int TotalScore = 0;
		public string TotalScoreString;
		public bool f_TotalScore = true;
		/// <summary>
		/// Per-player arrays hold GameLimits.MaxPlayers entries, indexed 0 to MaxPlayers - 1.
		/// </summary>
		public int[] PlayerScore = new int[GameLimits.MaxPlayers];
		public string[] PlayerScoreString = new string[GameLimits.MaxPlayers];
		public bool f_PlayerScore = true;
		public int[] EnemiesDestroyed = new int[GameLimits.MaxPlayers];
		public string[] EnemiesDestroyedString = new string[GameLimits.MaxPlayers];
		public bool f_EnemiesDestroyed = true;
		public int[] FriendlyFire = new int[GameLimits.MaxPlayers];
		public string[] FriendlyFireString = new string[GameLimits.MaxPlayers];
		public bool f_FriendlyFire = true;

		/// <summary>
		/// Fixed heading texts for the statistic strings.
		/// </summary>
		public const string LastHiscoreTitle = "Current Hiscore";
		public const string TotalScoreTitle = "Total Score";
		public const string NewHiscoreTitle = "New Hiscore!";
		public const string PlayerScoreTitle = "Player Score";
		public const string EnemiesDestroyedTitle = "Enemies Destroyed";
		public const string FriendlyFireTitle = "Friendly Fire";

		/// <summary>
		/// Convert from numerical values to string values.
		/// </summary>
		public void CreateStrings()
		{
			// The strings are snapshots; later changes to the numbers need another call.
			LastHiScoreString = LastHiScore.ToString();
			TotalScoreString = TotalScore.ToString();

			// Fills all MaxPlayers slots, so a slot never set shows as "0".
			for (int i = 0; i < GameLimits.MaxPlayers; i++)
			{
				PlayerScoreString[i] = PlayerScore[i].ToString();
				EnemiesDestroyedString[i] = EnemiesDestroyed[i].ToString();
				FriendlyFireString[i] = FriendlyFire[i].ToString();
			}
		}
	}
}
