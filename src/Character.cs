/*
 * Base class for moving, aiming actors, run once per frame through Update and then drawn through
 * Draw. Update works in a fixed order. The weapon ticks and subclass logic runs. The outer push
 * decays, subclasses pick an aim goal and the aim turns toward it. Subclasses set the move vector,
 * the push is added, and GameplayScreen.MoveObject moves the position before the collision box is
 * rebuilt. Draw builds a world matrix from aim and position. For players it also tilts by speed,
 * draws the held weapon and a health indicator, and clears the damage blink flag after a
 * non-shadow pass.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PhysCoop
{
    public abstract class Character
    {
        public ScreenManager screenManager;
        public GameplayScreen screen;

        //animations
        public int SwitchTimeLeft = 0;


        public Weapon SelectedWeapon;

        /// <summary>
        /// UpdateAABB reads X and Z as the ground plane, so Y has no effect on collision.
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// The facing actually drawn, turned toward AimGoalDir by at most MaxAimSpeed per update
        /// and renormalized each time.
        /// </summary>
        public Vector2 AimDir = new Vector2(0, -1);
        public Vector2 AimGoalDir = new Vector2(0, -1);
        public Vector2 MoveVector = Vector2.Zero;
        /// <summary>
        /// External push added to movement every update, then shrunk toward zero by AntiOuterForce
        /// on each axis.
        /// </summary>
        public Vector2 OuterForce = Vector2.Zero;

        public int Health;
        public LevelFileData.Area InArea;

        public Model MyModel;

        public int HalfWidth;

        public float MaxAimSpeed;
        public float MaxMovementSpeed;
        public int MaxHealth;
        public float AntiOuterForce;

        public CharacterValue MyValue;

        public AABB2D AABB;

        /// <summary>
        /// For players this is cleared after each non-shadow Draw, so it must be set again every
        /// frame to keep blinking.
        /// </summary>
        public bool DamageBlink = false;
        public bool WeaponRed = false;

        public List<MountedWeaponPosition> MountedWeapons = new List<MountedWeaponPosition>(1);

        public class MountedWeaponPosition
        {
            public Vector3 SpawnPosition;
            public int GunFlameIndex;
            public Vector3 ShellEjectOrigin;
            public Vector3 ShellEjectDirection;

            public MountedWeaponPosition(Vector3 spawnPosition, int beamIndex, Vector3 shellPos, Vector3 shellDir)
            {
                SpawnPosition = spawnPosition;
                GunFlameIndex = beamIndex;
                ShellEjectOrigin = shellPos;
                ShellEjectDirection = shellDir;
            }
        }


        protected Character()
        {
        }

        public abstract void UpdateMovementDir(InputState input);

        public abstract void UpdateLogic();

        public abstract void UpdateAimGoalDir(InputState input);

        public abstract void Damaged(Character shooter, int damage, ParticleEffectManager.EnemyDeathEffect deathEffect);

        /// <summary>
        /// Square box of side 2 * HalfWidth centred on X and Z; Position (100, 0, 50) with
        /// HalfWidth 10 gives Min (90, 40) and Max (110, 60).
        /// </summary>
        public void UpdateAABB()
        {
            AABB.Min.X = Position.X - HalfWidth;
            AABB.Min.Y = Position.Z - HalfWidth;
            AABB.Max.X = Position.X + HalfWidth;
            AABB.Max.Y = Position.Z + HalfWidth;
        }

        public void Update(InputState input)
        {
            SelectedWeapon.Update();
            UpdateLogic();
            UpdateOuterForce();
            UpdateAimGoalDir(input);
            UpdateAiming();
            UpdateMovementDir(input);

            // The push is added after the subclass sets MoveVector, so a knocked character drifts
            // even when not steering.
            MoveVector += OuterForce;


            // Position and MoveVector go by reference, so MoveObject may change both; the box
            // passed still holds last update's position.
            screen.MoveObject(ref Position, AABB, ref MoveVector, 0, this);





            // Refreshed after the move so later checks against AABB see the new position.
            UpdateAABB();
        }

        void UpdateAiming()
        {
            AimDir = Vector2.Normalize(Oak.TurnToFace2DVector(AimDir, AimGoalDir, MaxAimSpeed));
        }

        /// <summary>
        /// Each axis steps toward zero and is clamped so it never crosses; X = -5 with
        /// AntiOuterForce 2 goes -3, -1, then 0.
        /// </summary>
        void UpdateOuterForce()
        {
            if (OuterForce.X < 0)
            {
                OuterForce.X += AntiOuterForce;
                if (OuterForce.X >= 0) OuterForce.X = 0;
            }
            else if (OuterForce.X > 0)
            {
                OuterForce.X -= AntiOuterForce;
                if (OuterForce.X <= 0) OuterForce.X = 0;
            }

            if (OuterForce.Y < 0)
            {
                OuterForce.Y += AntiOuterForce;
                if (OuterForce.Y >= 0) OuterForce.Y = 0;
            }
            else if (OuterForce.Y > 0)
            {
                OuterForce.Y -= AntiOuterForce;
                if (OuterForce.Y <= 0) OuterForce.Y = 0;
            }
        }

        public void Draw(Effect effect, bool shadowPass)
        {
            // Order is yaw from aim, then the player tilt, then translation, so the tilt happens
            // about the model's own centre.
            Matrix worldMatrix = Matrix.CreateRotationY(Oak.V2ToAngle(AimDir));
            if (this is Player)
            {
                // The tilt axis lies on the ground, perpendicular to movement, and the angle is
                // speed over max speed in degrees, so full speed tilts by one degree.
                Matrix roll = Matrix.CreateFromAxisAngle(Vector3.Cross(Vector3.Up, Oak.V2toV3(MoveVector)), MoveVector.Length() / MaxMovementSpeed * MathHelper.ToRadians(1));
                Matrix.Multiply(ref worldMatrix, ref roll, out worldMatrix);
            }
            Matrix translation = Matrix.CreateTranslation(Position);
            Matrix.Multiply(ref worldMatrix, ref translation, out worldMatrix);


            effect.Parameters["World"].SetValue(worldMatrix);
            if (!shadowPass)
            {
                if (this is Player)
                {
                    effect.Parameters["AlphaReplaceColor"].SetValue(screenManager.PlayerColors[(this as Player).index]);
                    effect.Parameters["Blink"].SetValue(DamageBlink);
                }
            }
            MyModel.Meshes[0].MeshParts[0].Effect = effect;
            MyModel.Meshes[0].Draw();

            if (this is Player)
            {
                // The weapon model also blinks while WeaponRed is set, even without damage.
                if (!shadowPass) effect.Parameters["Blink"].SetValue(DamageBlink || WeaponRed);

                Weapon.Attr[(int)SelectedWeapon.WpnType].PlayerWeaponModel.Meshes[0].MeshParts[0].Effect = effect;
                Weapon.Attr[(int)SelectedWeapon.WpnType].PlayerWeaponModel.Meshes[0].Draw();

                if (!shadowPass)
                {
                    // Reset so later draws with the same effect do not inherit the blink.
                    effect.Parameters["Blink"].SetValue(false);
                    DamageBlink = false;
                    int index;
                    // Zero health picks model 0; otherwise the health fraction is scaled by (count
                    // - 1) and rounded up, so any health above zero picks at least 1; with 5
                    // models, 30 of 100 gives ceil(1.2) = 2.
                    if (Health == 0) index = 0;
                    else index = (int)Math.Ceiling(Health / (float)MaxHealth * (screenManager.GGRes.m_player_healthindicator.Length - 1));
                    screenManager.GGRes.m_player_healthindicator[index].Meshes[0].MeshParts[0].Effect = effect;
                    screenManager.GGRes.m_player_healthindicator[index].Meshes[0].Draw();
                }
            }
        }
    }
}
