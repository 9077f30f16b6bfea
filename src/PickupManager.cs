/*
 * Spawns, animates and collects floating pickups. Each pickup owns one slot in an instanced model
 * collection, chosen by its type. Inactive Pickup objects are reused before new ones are added.
 * Update bounces each active pickup above a floor height, spins it and rewrites its model slot. It
 * counts down its life, shrinks it away, and tests its box against each player. On contact,
 * PickupEvent applies the effect and Deactivate frees the model slot.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;


namespace PhysCoop
{
    public class PickupManager
    {
        /// <summary>
        /// Collision box half-side, giving a 40 by 40 box on the ground plane.
        /// </summary>
        private const float HalfSize = 20;
        /// <summary>
        /// Floor height for the bounce; also lifts the collection effect above the pickup.
        /// </summary>
        private const float FloatOffset = 36;

        public enum PickupType
        {
            Shield,
            Health,
            Star,
            Score,
            Multiplier
        }

        private ScreenManager screenManager;
        private GameplayScreen screen;

        /// <summary>
        /// Matches the number of PickupType values, for random types and for the initial slot
        /// reservation.
        /// </summary>
        private const int PickupTypeCount = 5;

        public InstancedCPUModelCollection models;

        public class Pickup
        {
            public bool IsActive;
            public AABB2D AABB;
            public Vector3 Position;
            public float Rotation;
            public float Velocity;
            public int TimeLeftToLive;
            public float Scale;
            public PickupType Type;
            public int MyModelIndex;
        }

        List<Pickup> pickupList;

        public PickupManager(ScreenManager sm, GameplayScreen scr)
        {
            screenManager = sm;
            screen = scr;
            models = new InstancedCPUModelCollection(screenManager.GGRes.pickupModels, screen, PickupTypeCount);
            pickupList = new List<Pickup>(5);
        }

        public void Update()
        {
            foreach (Pickup p in pickupList)
            {
                if (!p.IsActive) continue;

                // Gravity of 0.1 per update; starting at Y 48 with velocity 3, a pickup rises,
                // then falls back toward the floor.
                p.Velocity -= 0.1f;
                p.Position.Y += p.Velocity;
                if (p.Position.Y < FloatOffset)
                {
                    // Reverses and halves the speed, so a drop at -2 bounces back at +1.
                    p.Velocity *= -0.5f;
                    p.Position.Y = FloatOffset +0.1f;
                }
                p.Rotation += 0.012f;

                Matrix transformations = Matrix.CreateScale(p.Scale);
                Matrix rot = Matrix.CreateRotationY(p.Rotation);
                Matrix translation = Matrix.CreateTranslation(p.Position);

                Matrix.Multiply(ref transformations, ref rot, out transformations);
                Matrix.Multiply(ref transformations, ref translation, out transformations);
                models.UpdateReservedInstance(p.MyModelIndex, transformations);

                // 360 updates at full size, then the scale drops 0.02 per update from 1 until it
                // reaches 0.1 or less, then the pickup is removed.
                if (p.IsActive)
                {
                    if (p.TimeLeftToLive > 0) p.TimeLeftToLive--;
                    else
                    {
                        if (p.Scale > 0.1f) p.Scale -= 0.02f;
                        else Deactivate(p);
                    }

                    
                }

                // The box is set only at creation; the pickup moves only in Y, so it still
                // matches. The first player found overlapping gets the pickup.
                if (p.IsActive)
                    for (int i = 0; i < GameLimits.MaxPlayers; ++i)
                        if (Oak.IntersectAABB2DvsAABB2D(ref p.AABB, ref screen.playerList[i].AABB))
                        {
                            PickupEvent(p, i);
                            Deactivate(p);
                            break;
                        }
            }
        }

        void PickupEvent(Pickup pickup, int playerIndex)
        {
            switch (pickup.Type)
            {
                case PickupType.Shield:
                    screen.soundBank.PlayCue("ShieldUp");
                    screen.playerList[playerIndex].ActivateShield();
                    screen.particleEffectManager.Create_ActivatePlayerShield(screen.playerList[playerIndex].Position);
                    break;
                case PickupType.Health:
                    screen.soundBank.PlayCue("HealthGained");
                    // Adds 5 percent of the shared maximum, clamped; a maximum of 1000 adds 50.
                    screen.GlobalPlayerHealth += (int)((float)screen.GlobalPlayerHealthMax * 0.05f);
                    if (screen.GlobalPlayerHealth > screen.GlobalPlayerHealthMax) screen.GlobalPlayerHealth = screen.GlobalPlayerHealthMax;
                    screen.particleEffectManager.Create2D_HealthGained();
                    break;
                case PickupType.Star:
                    screen.playerList[playerIndex].GiveAGoldStar();
                    break;
                case PickupType.Score:
                    screen.soundBank.PlayCue("Pickupsound");
                    // Score is 8 times the player's multiplier times the difficulty multiplier.
                    screen.playerList[playerIndex].IncDecScore(8 * screen.playerList[playerIndex].ScoreMultiplier * screen.DifficultyScoreMultiplier);
                    break;
                case PickupType.Multiplier:
                    screen.soundBank.PlayCue("Pickupsound");
                    screen.playerList[playerIndex].GiveMultiplier();
                    break;
            }
            // Runs for every type, placed FloatOffset above the pickup's current position.
            screen.particleEffectManager.PickupEffect(pickup.Position + new Vector3(0, FloatOffset, 0));
        }

        public void CreatePickup(Vector3 Position, PickupType Type)
        {
            InitializePickup(Position, Type);
        }

        public void CreatePickup(Vector3 Position)
        {
            InitializePickup(Position, (PickupType)screen.rnd.Next(PickupTypeCount));
        }

        void Deactivate(Pickup pickup)
        {
            pickup.IsActive = false;
            models.DeleteReservedModel(pickup.MyModelIndex);
        }

        public void InitializePickup(Vector3 pos, PickupType type)
        {
            Pickup pickup = null;
            foreach (Pickup p in pickupList)
            {
                if (!p.IsActive)
                {
                    pickup = p;
                    break;
                }
            }

            if (pickup == null)
            {
                pickup = new Pickup();
                pickupList.Add(pickup);
            }

            pickup.IsActive = true;
            pickup.Position = pos;
            // Start height is forced to 48 whatever Y was passed in.
            pickup.Position.Y = 48;
            pickup.AABB = new AABB2D(new Vector2(pos.X - HalfSize, pos.Z - HalfSize), new Vector2(pos.X + HalfSize, pos.Z + HalfSize));
            pickup.Rotation = 0;
            pickup.Velocity = 3;
            pickup.TimeLeftToLive = 360;
            pickup.Scale = 1;
            pickup.Type = type;
            // The type's integer value is used as the model variation index. The identity
            // transform holds only until the next Update writes the real one.
            pickup.MyModelIndex = models.CreateReservedInstance(Matrix.Identity, (int)pickup.Type);
        }
    }
}
