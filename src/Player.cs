/*
 * Drives one player-controlled character: it sets up that player's HUD corner, gun-flame mounts
 * and six-weapon set, then each frame turns stick input into camera-relative movement and aim.
 * UpdateLogic also regenerates health, emits trail particles, animates the shield and keeps InArea
 * in step with the player's position. Damaged, IncDecScore, EnemyDestroyed and the star methods
 * change score, multiplier and health, including the GlobalPlayerHealth pool shared through the
 * screen. UpdatePlayerVIS builds shadow geometry from nearby room walls for DrawVIS, and
 * DrawInterface draws the HUD panel. InitPlayer must run first, because every other method reads
 * the screenManager, screen, index and SelectedWeapon it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
namespace PhysCoop
{
    /// <summary>
    /// A Character that reads its input from the gamepad slot given by index and reports score and
    /// kills to the shared screen statistics.
    /// </summary>
    public class Player : Character
    {
        /// <summary>
        /// Score is clamped to plus or minus this value, which is as much as the five ScoreDigits
        /// slots can show.
        /// </summary>
        const int MAXSCORE = 99999;
        /// <summary>
        /// Area of the t_mega atlas that holds the HUD panel background; its width and height (82
        /// by 187) also set the panel's size on screen.
        /// </summary>
        Rectangle InterfaceSourceRect = new Rectangle(1966, 1733, 82, 187);

        /// <summary>
        /// InitPlayer fills this in a fixed order, and SwitchWeapon takes a position in this list,
        /// so the order decides which slot holds which weapon.
        /// </summary>
        public List<Weapon> WeaponList = new List<Weapon>();
        public float WeaponFlameTransparency = 0f;
        /// <summary>
        /// Frames left before health regeneration resumes; an unshielded hit sets it to 180 and
        /// UpdateLogic counts it down.
        /// </summary>
        int RegenerateDelay = 0;
        public int index;
        /// <summary>
        /// Triangle-list vertices rebuilt by UpdatePlayerVIS, six per wall; it starts empty so
        /// DrawVIS draws nothing until the first rebuild.
        /// </summary>
        VertexPosition[] VISVertices = new VertexPosition[0];
        public int Score;
        /// <summary>
        /// Filled from Score by Oak.ValueIntoDigitSlots; DrawInterface draws index 0 in the
        /// rightmost slot and higher indices further left.
        /// </summary>
        public int[] ScoreDigits = new int[5];
        /// <summary>
        /// Kept apart from the digits because they carry no sign; DrawInterface uses it to add a
        /// minus glyph.
        /// </summary>
        public bool NegativeScore = false;
        public int Stars = 0;
        /// <summary>
        /// Countdown from 180 after a star is gained; it feeds the pulsing scale of the owned-star
        /// icons.
        /// </summary>
        public int NewStarTime = 0;
        /// <summary>
        /// Star points toward the next gold star; IncStarScore turns every 8 of them into one star.
        /// </summary>
        public int StarScoreCollected = 0;
        /// <summary>
        /// Kills since the multiplier last rose; every second kill raises ScoreMultiplier and
        /// resets this to 0.
        /// </summary>
        public int EnemyCountTowardsMultiplier = 0;
        /// <summary>
        /// Toggled by DrawInterface while reloading or switching, which makes the weapon icon blink
        /// between full and low alpha.
        /// </summary>
        public bool WeaponBlinkShow = true;
        Rectangle InterfaceDestRect;
        /// <summary>
        /// Anchor for the owned-star icons, 17 px left of the panel's right edge and 32 px below
        /// its top; each further star is drawn 16 px lower, and the 2D star effect spawns here.
        /// </summary>
        public Vector2 InterfaceStarsOwnedFirstCenter;

        /// <summary>
        /// A 4000 by 4000 box centred on the player's ground position, recomputed every
        /// UpdateLogic.
        /// </summary>
        public AABB2D AI_LosCutout;

        /// <summary>
        /// Counts frames down to the next trail emission; UpdateLogic resets it to 3, so trails
        /// spawn every third frame.
        /// </summary>
        int MoveTrailTimer = 0;
        /// <summary>
        /// Entries 0 to 2 are emitter offsets in the player's local space and entries 3 to 5 are
        /// the matching emit directions; entry i pairs with entry i + 3, and both are rotated by
        /// the aim angle before use.
        /// </summary>
        static Vector3[] MoveTrail = new Vector3[]{new Vector3(0,11,-27),//Base pos.
                                                   new Vector3(17,8,27),
                                                   new Vector3(-17,8,27),
                                                   Vector3.Normalize(new Vector3(0,-1,-1)),//Base dir.
                                                   Vector3.Normalize(new Vector3(1.0f,-1,1.0f)),
                                                   Vector3.Normalize(new Vector3(-1.0f,-1,1.0f))};
        /// <summary>
        /// Ranges from 1 to 4: EnemyDestroyed raises it, GiveMultiplier caps it, and any enemy hit
        /// that gets past the shield resets it to 1.
        /// </summary>
        public int ScoreMultiplier = 1;

        /// <summary>
        /// An active shield absorbs exactly one hit and then switches to fading.
        /// </summary>
        public bool PlayerShieldIsActive = false;
        /// <summary>
        /// While fading, UpdateLogic grows PlayerShieldScale by 0.2 per frame until it reaches
        /// StandardShieldScale; DrawMyShield keeps drawing it until then.
        /// </summary>
        public bool PlayerShieldIsFading = false;
        /// <summary>
        /// Starting at 1.0, the scale reaches 1.6 after about three frames of fading.
        /// </summary>
        public float PlayerShieldScale = 1;

        /// <summary>
        /// Player slots 0 to 3 each map to one corner of the title-safe area; any other index
        /// leaves the panel at (0,0).
        /// </summary>
        public void InitPlayer(int ind, ScreenManager sm, GameplayScreen scr, Vector3 pos, LevelFileData.Area startArea)
        {
            screenManager = sm;
            screen = scr;
            index = ind;
            Viewport viewport = screenManager.GraphicsDevice.Viewport;

            // Only the size is set here; the switch below moves the panel into its corner.
            InterfaceDestRect = new Rectangle(0, 0, InterfaceSourceRect.Width, InterfaceSourceRect.Height);
            // For example, index 3 puts the panel's right edge on the safe area's right edge and
            // its bottom on the safe area's bottom.
            switch (index)
            {
                case 0: InterfaceDestRect.X = viewport.TitleSafeArea.Left; InterfaceDestRect.Y = viewport.TitleSafeArea.Top; break;
                case 1: InterfaceDestRect.X = viewport.TitleSafeArea.Left; InterfaceDestRect.Y = viewport.TitleSafeArea.Bottom - InterfaceDestRect.Height; break;
                case 2: InterfaceDestRect.X = viewport.TitleSafeArea.Right - InterfaceDestRect.Width; InterfaceDestRect.Y = viewport.TitleSafeArea.Top; break;
                case 3: InterfaceDestRect.X = viewport.TitleSafeArea.Right - InterfaceDestRect.Width; InterfaceDestRect.Y = viewport.TitleSafeArea.Bottom - InterfaceDestRect.Height; break;
            }
            // The star anchor depends on InterfaceDestRect, so it must be set after the corner
            // switch.
            InterfaceStarsOwnedFirstCenter = new Vector2(InterfaceDestRect.Right - 17, InterfaceDestRect.Top + 32);
            InArea = startArea;
            Position = pos;
            // The two mounts are mirror images about the model's X axis; each keeps the beam index
            // that UpdateLogic fades through BeamTransparency.
            MountedWeapons.Add(new MountedWeaponPosition(new Vector3(30, 36, 31), screen.particleEffectManager.GunFlameBeams.CreateBeam(screen.particleEffectManager.GunFlameBeams.BallisticGunFlame, Vector3.One, 0, Vector3.Zero, 0), new Vector3(34, 40, -2), Vector3.Normalize(new Vector3(1, 1.2f, 0))));//Right Eye
            MountedWeapons.Add(new MountedWeaponPosition(new Vector3(-30, 36, 31), screen.particleEffectManager.GunFlameBeams.CreateBeam(screen.particleEffectManager.GunFlameBeams.BallisticGunFlame, Vector3.One, 0, Vector3.Zero, 0), new Vector3(-34, 40, -2), Vector3.Normalize(new Vector3(-1, 1.2f, 0))));//Left Eye

            MyModel = screenManager.GGRes.m_player;
            HalfWidth = 37;//Exact: 32.5
            MaxAimSpeed = 0.35f;

            MaxMovementSpeed = 6.0f;
            MaxHealth = 100;
            AntiOuterForce = 0.30f;
            MyValue = CharacterValue.Low;
            Score = 0;
            // Machinegun sits at slot 0 and is the starting weapon; Rocketlauncher is slot 5.
            WeaponList.Add(new Weapon(this, Weapon.WeaponType.Machinegun));
            WeaponList.Add(new Weapon(this, Weapon.WeaponType.Shotgun));
            WeaponList.Add(new Weapon(this, Weapon.WeaponType.Lasergun));
            WeaponList.Add(new Weapon(this, Weapon.WeaponType.Blaster));
            WeaponList.Add(new Weapon(this, Weapon.WeaponType.Gaussgun));
            WeaponList.Add(new Weapon(this, Weapon.WeaponType.Rocketlauncher));
            SelectedWeapon = WeaponList[0];
        }
        #region Update
        /// <summary>
        /// At full stick deflection MoveVector has length MaxMovementSpeed (6); smaller deflections
        /// scale it down in proportion.
        /// </summary>
        public override void UpdateMovementDir(InputState input)
        {
            MoveVector = CamToWorldInput(input.LeftStick(index)) * MaxMovementSpeed;
        }
        #region Update Logic
        /// <summary>
        /// Runs once per frame. The off-camera teleport comes before the area check, so InArea
        /// matches wherever the player ends up.
        /// </summary>
        public override void UpdateLogic()
        {
            // Falls by 0.25 per frame, so a flame set to 1 by firing is gone after four frames;
            // the clamp stops it going below 0.
            WeaponFlameTransparency = MathHelper.Clamp(WeaponFlameTransparency - 0.25f, 0, 1);

            for (int i = 0; i < MountedWeapons.Count; i++)
            {
                // A GunFlameIndex of -1 marks a mount with no beam to update.
                if (MountedWeapons[i].GunFlameIndex != -1)
                {
                    screen.particleEffectManager.GunFlameBeams.BeamTransparency(MountedWeapons[i].GunFlameIndex, WeaponFlameTransparency);
                }
            }

            //if player is no longer inside the camera, move player into camera and forget his last area
            if (!Oak.IntersectAABB2DvsAABB2D(ref AABB, ref screen.camera.completeMapAABB))
            {
                // The area is picked from the camera target rather than the player position, so
                // the player reappears where the camera is looking.
                screen.PlacePlayerNear(screen.GetClosestAreaAtPosition(screen.camera.TargetPos), index, true);
            }

            CheckIfMoveToNewArea();

            //Regenerate health:
            if (RegenerateDelay <= 0)
            {
                // Adds 1 health per frame, up to MaxHealth; after a hit the 180-frame delay comes
                // first, so a player at 0 is full again about 280 frames later.
                Health++;
                if (Health > MaxHealth) Health = MaxHealth;
            }
            else RegenerateDelay--;

            // The timer is decremented before the test, so the first emission happens on the very
            // first update.
            MoveTrailTimer--;
            if (MoveTrailTimer <= 0)
            {
                // Each emission spawns three particles, one from each MoveTrail offset.
                MoveTrailTimer = 3;
                for (int i = 0; i < 3; i++)
                {
                    // Offset and direction are turned by the same Y rotation taken from AimDir, so
                    // the trail follows the way the player faces rather than the way it moves.
                    Vector3 birthPos = Position + Vector3.Transform(MoveTrail[i], Matrix.CreateRotationY(Oak.V2ToAngle(AimDir)));
                    Vector3 birthDir = Vector3.Transform(MoveTrail[i + 3], Matrix.CreateRotationY(Oak.V2ToAngle(AimDir)));
                    float birthSpeed = 32;
                    // The middle emitter (index 0) shoots faster than the two side emitters, at 55
                    // against 32.
                    if (i == 0)
                    {
                        //middle move trail.
                        birthSpeed = 55;
                    }
                    // RndDirVariation scatters the direction by 25, so the particles spread out.
                    screen.particleEffectManager.Create_PlayerMoveTrail(birthPos, screen.particleEffectManager.RndDirVariation(birthDir, 25.0f), birthSpeed);

                }
            }


            // Stops at 0, and the star pulse in DrawInterface reads it.
            if (NewStarTime > 0) NewStarTime--;


            if (PlayerShieldIsFading)
            {
                PlayerShieldScale += 0.2f;
                // The test uses >=, so float rounding that goes past 1.6 still ends the fade.
                if (PlayerShieldScale >= StandardShieldScale)
                {
                    PlayerShieldIsFading = false;
                }
            }
            // Oak.V3toV2 maps the world XZ plane to 2D, so this box covers plus or minus 2000 on X
            // and Z.
            AI_LosCutout.Min = Oak.V3toV2(Position) + new Vector2(-2000, -2000);
            AI_LosCutout.Max = Oak.V3toV2(Position) + new Vector2( 2000,  2000);

        }
        #endregion
        #region Update Aim
        /// <summary>
        /// Two aim modes are chosen by the per-player setting: turn mode steers the current
        /// direction, and the other mode points straight at the stick's world direction.
        /// </summary>
        public override void UpdateAimGoalDir(InputState input)
        {
            if (screenManager.PersonalSettings[index].AimTurnLeftRightMode)
            {
                // A 0.05 dead zone on the stick's X axis; inside it the aim does not change.
                if (input.RightStick(index).X > 0.05f || input.RightStick(index).X < -0.05f)
                {
                    // Turns by stick X times 0.05 radians per frame, so full deflection turns
                    // about 2.9 degrees per frame; normalising after each turn keeps rounding from
                    // changing the length.
                    AimGoalDir = Vector2.Transform(AimGoalDir, Matrix.CreateRotationZ(input.RightStick(index).X * 0.05f));
                    AimGoalDir.Normalize();
                }
            }
            else
            {
                // Below a stick length of 0.4 the last goal direction is kept, so letting go of
                // the stick does not snap the aim.
                if (input.RightStick(index).Length() > 0.4f)
                    AimGoalDir = Vector2.Normalize(CamToWorldInput(input.RightStick(index)));
            }
        }
        #endregion
        /// <summary>
        /// Rotates a stick vector from screen space into world XZ space using the camera's
        /// horizontal viewing direction, so pushing up moves the player away from the camera
        /// whatever the camera's heading.
        /// </summary>
        Vector2 CamToWorldInput(Vector2 input)
        {
            Vector2 MireriaPlaneDir = new Vector2(0, 1);//plane dir of camera.
            Vector2 MireriaSpinSightDir = Oak.V3toV2(screen.camera.InvLookAtDir);
            // This is the signed angle between the camera's ground-projected inverse look
            // direction and +Y, wrapped to the range minus pi to pi; if the projection equals
            // (0,1) the angle is 0 and the input passes through unchanged.
            float MireriaRotAngle = MathHelper.WrapAngle(Oak.V2ToAngle(MireriaSpinSightDir) - Oak.V2ToAngle(MireriaPlaneDir));
            // The stick's Y value goes into world Z before the Y-axis rotation, and V3toV2 then
            // reads back X and Z.
            return (Oak.V3toV2(Vector3.Transform(new Vector3(input.X, 0, input.Y), Matrix.CreateRotationY(MireriaRotAngle))));
        }
        #endregion
        #region Gameplay Logic
        /// <summary>
        /// A shield absorbs the whole hit: no health loss, no regen delay and no score penalty.
        /// Otherwise the hit goes both to this player's health and to the shared global health,
        /// with different rules for friendly and enemy shooters.
        /// </summary>
        public override void Damaged(Character shooter, int damage, ParticleEffectManager.EnemyDeathEffect deathEffect)
        {
            // Once used, the shield switches to fading, so it protects against only one hit.
            if (PlayerShieldIsActive)
            {
                PlayerShieldIsActive = false;
                PlayerShieldIsFading = true;
                screen.soundBank.PlayCue("ShieldProtect");
            }
            else
            {
                // Every hit that gets past the shield restarts the 180-frame regeneration delay.
                RegenerateDelay = 180;
                DamageBlink = true;
                float vibration;
                //friendly fire
                if (shooter is Player)
                {
                    (shooter as Player).IncDecScore(-(int)Weapon.Attr[(int)shooter.SelectedWeapon.WpnType].FFAmount);
                    // The shooter, not the victim, pays the friendly-fire penalty: the FFAmount of
                    // the shooter's current weapon comes off both its score and its friendly-fire
                    // stat.
                    screen.stats.FriendlyFire[(shooter as Player).index] -= (int)Weapon.Attr[(int)shooter.SelectedWeapon.WpnType].FFAmount;

                    // Friendly fire costs global health at damage times
                    // FFGlobalHealthDamageMultiplier, with no extra for low health.
                    DamageGlobalHealth((int)(((float)damage) * screen.FFGlobalHealthDamageMultiplier));

                    // Health is clamped at 0 here; this method never starts any death handling.
                    Health -= damage;
                    if (Health < 0) Health = 0;

                    // Rumble strength grows as health drops, from 0.05 at full health to 0.45 at
                    // 0; at 25 of 100 it is 0.75 × 0.4 + 0.05 = 0.35.
                    vibration = MathHelper.Clamp(((1.0f - ((float)Health / MaxHealth)) * 0.4f + 0.05f), 0, 1);
                    screenManager.SetGamePadVibration((PlayerIndex)index, vibration, vibration, false, 30);
                }
                else
                {
                    // An enemy hit wipes multiplier progress back to 1 and also clears the kill
                    // count.
                    ScoreMultiplier = 1;
                    EnemyCountTowardsMultiplier = 0;
                    // Uses health from before this hit, so hurt players cost more global health:
                    // 10 damage at 50 of 100 health gives 10 + 0.5 × 20 = 20, and then the
                    // difficulty multiplier applies.
                    int DifficultyCorrectDamage = (int)(damage + (1.0f - ((float)Health / MaxHealth)) * (damage * 2));
                    DamageGlobalHealth((int)(((float)DifficultyCorrectDamage) * screen.DifficultyGlobalHealthDamageMultiplier));

                    Health -= damage;
                    // The <= test has the same effect as the < test in the friendly branch, since
                    // both only clamp to 0.
                    if (Health <= 0) Health = 0;

                    vibration = MathHelper.Clamp(((1.0f - ((float)Health / MaxHealth)) * 0.4f + 0.05f), 0, 1);
                    screenManager.SetGamePadVibration((PlayerIndex)index, vibration, vibration, false, 30);
                }
            }
        }
        /// <summary>
        /// The switch is refused while the current weapon is reloading or still inside its fire
        /// delay. weaponIndex must be a valid slot from 0 to 5, or the List indexer throws.
        /// </summary>
        public void SwitchWeapon(int weaponIndex)
        {
            //If we already reload or fire right now, we can't switch.
            if (SelectedWeapon.ReloadTimeLeft != 0 || SelectedWeapon.FireDelayRemaining != 0) return;

            if (WeaponList[weaponIndex] != null)
            {
                if (SelectedWeapon != null)
                {
                    // Zeroing the outgoing weapon's spread means it starts with no spread when
                    // selected again.
                    SelectedWeapon.CurrentRecoilSpread = 0;
                    SelectedWeapon.BaseSpread = 0;
                }
                SelectedWeapon = WeaponList[weaponIndex];
                // SwitchTimeLeft makes the HUD blink the icon and show the weapon name until it
                // runs out.
                SwitchTimeLeft = Weapon.SWITCHTIME;
                screen.soundBank.PlayCue("SwitchWeapon");
            }
        }
        #endregion
        #region VIS
        /// <summary>
        /// Rebuilds the shadow triangles for every room in the camera frustum. The array is sized
        /// from each room's TotalVISWallVertices, so that total must equal six times the room's
        /// number of north, south, west and east walls, or the writes below run past the end.
        /// </summary>
        public void UpdatePlayerVIS()
        {
            // Summed in a first pass so the array is resized once per call rather than once per
            // wall.
            int NewVertexCount = 0;
            foreach (LevelFileData.Room room in screen.roomsInCameraFrustum)
            {
                NewVertexCount += room.TotalVISWallVertices;
            }
            // Array.Resize keeps existing contents and reuses the array when the size is
            // unchanged; every slot is overwritten below either way.
            Array.Resize<VertexPosition>(ref VISVertices, NewVertexCount);
            int vertexIndex = 0;
            foreach (LevelFileData.Room room in screen.roomsInCameraFrustum)
            {
                foreach (LevelFileData.Room.Wall w in room.NorthWalls)
                {
                    // World Z is the wall box's 2D Y. A north wall casts a shadow only when the
                    // player is on the side its edge faces; otherwise six placeholder vertices
                    // keep the slot count fixed.
                    if (w.AABB.Min.Y < Position.Z)
                    {
                        // Placeholders keep each wall's six slots filled, so the total written
                        // matches the precomputed count.
                        AddBogusVertices(ref vertexIndex);
                    }
                    else
                        AddVISVertices(new Vector2(w.AABB.Max.X, w.AABB.Min.Y), new Vector2(w.AABB.Min.X, w.AABB.Min.Y), ref vertexIndex);
                }
                foreach (LevelFileData.Room.Wall w in room.SouthWalls)
                {
                    // Same test as for north walls, mirrored: a south wall casts a shadow only
                    // when its Max.Y is not beyond the player's Z.
                    if (w.AABB.Max.Y > Position.Z)
                    {
                        AddBogusVertices(ref vertexIndex);
                    }
                    else
                        AddVISVertices(new Vector2(w.AABB.Min.X, w.AABB.Max.Y), new Vector2(w.AABB.Max.X, w.AABB.Max.Y), ref vertexIndex);
                }
                foreach (LevelFileData.Room.Wall w in room.WestWalls)
                {
                    // West walls compare their Min.X with the player's X; walls behind the player
                    // get placeholders.
                    if (w.AABB.Min.X < Position.X)
                    {
                        AddBogusVertices(ref vertexIndex); 
                    }
                    else
                        AddVISVertices(new Vector2(w.AABB.Min.X, w.AABB.Min.Y), new Vector2(w.AABB.Min.X, w.AABB.Max.Y), ref vertexIndex);
                }
                foreach (LevelFileData.Room.Wall w in room.EastWalls)
                {
                    // East walls compare their Max.X with the player's X, mirroring the west-wall
                    // test.
                    if (w.AABB.Max.X > Position.X)
                    {
                        AddBogusVertices(ref vertexIndex); 
                    }
                    else
                        AddVISVertices(new Vector2(w.AABB.Max.X, w.AABB.Max.Y), new Vector2(w.AABB.Max.X, w.AABB.Min.Y), ref vertexIndex);
                }
            }
        }
        /// <summary>
        /// Writes six vertices at one point far off the map, forming two zero-area triangles that
        /// draw nothing.
        /// </summary>
        void AddBogusVertices(ref int vertexIndex)
        {
            VertexPosition[] temp = VISVertices;
            // vertexIndex is passed by ref, so the caller's write position moves forward by six.
            for (int i = 0; i < 6; i++)
                temp[vertexIndex++].Position = new Vector3(-5000, 0, 0);
        }
        /// <summary>
        /// Builds the shadow quad behind one wall edge as two triangles, (Right, Left,
        /// StretchedLeft) and (Right, StretchedLeft, StretchedRight), all at height 128. The
        /// stretched points extend each endpoint 50000 units along the ray from the player, so the
        /// quad covers everything the wall hides.
        /// </summary>
        void AddVISVertices(Vector2 Left, Vector2 Right, ref int vertexIndex)
        {
            VertexPosition[] temp = VISVertices;
            // Each wall direction passes its endpoints as (Left, Right) in a consistent order,
            // which keeps the triangle winding the same for every wall.
            temp[vertexIndex++].Position = new Vector3(Right.X, 128, Right.Y);
            temp[vertexIndex++].Position = new Vector3(Left.X, 128, Left.Y);
            // Example: with the player at (0,0) and Left at (100,0), StretchedLeft is (50000,0).
            Vector2 StretchedLeft = Oak.V3toV2(Position) + (Vector2.Normalize(Left - Oak.V3toV2(Position)) * 50000);
            temp[vertexIndex++].Position = new Vector3(StretchedLeft.X, 128, StretchedLeft.Y);
            temp[vertexIndex++].Position = new Vector3(Right.X, 128, Right.Y);
            temp[vertexIndex++].Position = new Vector3(StretchedLeft.X, 128, StretchedLeft.Y);
            // The second triangle reuses Right and StretchedLeft, so the two triangles share the
            // diagonal of the quad.
            Vector2 StretchedRight = Oak.V3toV2(Position) + (Vector2.Normalize(Right - Oak.V3toV2(Position)) * 50000);
            temp[vertexIndex++].Position = new Vector3(StretchedRight.X, 128, StretchedRight.Y);
        }

        /// <summary>
        /// Draws the shadow triangles with pass 0 of the given effect, using the Effect Begin/End
        /// API and the static graphics device.
        /// </summary>
        public void DrawVIS(Effect effect)
        {
            // The length stays 0 until UpdatePlayerVIS has found at least one wall in a visible
            // room.
            if (VISVertices.Length == 0) return;//Player has no vis.

            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();
            PhysCoop.graphics.GraphicsDevice.VertexDeclaration = screen.DefaultVertexDeclaration;
            // The primitive count is vertices divided by 3, which is exact because walls always
            // add vertices in groups of six.
            PhysCoop.graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, VISVertices, 0, VISVertices.Length / 3);

            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }
        #endregion
        /// <summary>
        /// The size at which a fading shield stops being drawn.
        /// </summary>
        const float StandardShieldScale = 1.6f;
        /// <summary>
        /// Adds amount as given; callers apply any multiplier. The sign flag is taken before
        /// clamping, and the digits are refreshed from the clamped value so the HUD and Score
        /// agree.
        /// </summary>
        public void IncDecScore(int amount)
        {
            Score += amount;
            // Exactly 0 counts as not negative, so no minus glyph is drawn.
            if (Score < 0) NegativeScore = true;
            else NegativeScore = false;
            // Example: 99990 + 50 is clamped to 99999.
            if (Score < -MAXSCORE) Score = -MAXSCORE;
            else if (Score > MAXSCORE) Score = MAXSCORE;
            Oak.ValueIntoDigitSlots(ref ScoreDigits, Score);
        }
        /// <summary>
        /// Every eighth star point gives a star, and any excess carries over. The points are used
        /// up even when GiveAGoldStar refuses because the player already has 4 stars.
        /// </summary>
        public void IncStarScore()
        {
            StarScoreCollected++;
            // Point totals only rise by one per call, so one subtraction of 8 is enough.
            if (StarScoreCollected >= 8)
            {
                StarScoreCollected -= 8;
                GiveAGoldStar();
            }
        }
        /// <summary>
        /// Counts the kill in the screen stats, and every second kill raises the multiplier; going
        /// from 1 to 4 takes six kills without an enemy hit in between.
        /// </summary>
        public void EnemyDestroyed()
        {
            screen.stats.EnemiesDestroyed[index]++;
            EnemyCountTowardsMultiplier++;
            if (EnemyCountTowardsMultiplier >= 2)
            {
                GiveMultiplier();
                EnemyCountTowardsMultiplier = 0;
            }
        }
        /// <summary>
        /// Raises the multiplier by one, with a cap of 4.
        /// </summary>
        public void GiveMultiplier()
        {
            ScoreMultiplier++;
            if (ScoreMultiplier > 4)
                ScoreMultiplier = 4;
        }
        /// <summary>
        /// Does nothing at 4 stars: no effect, sound or pulse.
        /// </summary>
        public void GiveAGoldStar()
        {
            // Four is also the most the HUD star column is laid out for.
            if(Stars < 4)
            {
                Stars++;
                NewStarTime = 180;
                screen.particleEffectManager.CreatePlayerGoldStarRain(Position);
                screen.particleEffectManager.Create2D_PlayerGoldStarEffect(InterfaceStarsOwnedFirstCenter);
                screen.soundBank.PlayCue("GoldStarGained");
            }
        }
        #region draw
        /// <summary>
        /// Draws the HUD panel for joined players only: background, score, gamer picture,
        /// multiplier, owned stars, weapon icon and name, ammo, stars needed for the selected
        /// weapon, and an arrow to the nearest enemy when few remain. The base alpha of 0.8 dims
        /// most elements.
        /// </summary>
        public void DrawInterface(SpriteBatch spriteBatch)
        {
            // Players who have not joined draw nothing, though their Player object can still
            // exist.
            if (!screenManager.PlayerIsInGame[index]) return;
            float alpha = 0.8f;
            SpriteFont font = screenManager.Font;
            Color WhiteIconColor = new Color(1, 1, 1, 1f * alpha);
            Color BlackIconColor = new Color(0, 0, 0, 1f * alpha);

            //Background + Picture
            spriteBatch.Draw(screenManager.GGRes.t_mega, InterfaceDestRect, InterfaceSourceRect, new Color(1, 1, 1, 0.7f * alpha));

            //Score Digits
            #region Score
            bool HasDigitalDrawn = false;
            Vector2 ViaScore;
            // Walks from the highest digit slot down, skipping leading zeros. The first nonzero
            // digit turns drawing on for it and every lower slot, and slot 0 is always drawn, so a
            // zero score shows a single "0".
            for (int pos = ScoreDigits.Length - 1; pos >= 0; pos--)
            {
                // Slot pos sits 15 px further left for each step up, so slot 0 sits 16 px inside
                // the panel's right edge.
                ViaScore = new Vector2(InterfaceDestRect.Right - 16 - pos * 15, InterfaceDestRect.Top + 3);
                // The minus glyph goes one slot left of the first nonzero digit, so it sits right
                // against the number.
                if (ScoreDigits[pos] > 0)
                {
                    if (!HasDigitalDrawn)
                    {
                        HasDigitalDrawn = true;
                        if (NegativeScore)
                        {//Draw "-"
                            spriteBatch.Draw(screenManager.GGRes.t_mega, ViaScore + new Vector2(-15, 0) + Vector2.One, new Rectangle(149, 1888, 15, 27), BlackIconColor);
                            spriteBatch.Draw(screenManager.GGRes.t_mega, ViaScore + new Vector2(-15, 0), new Rectangle(149, 1888, 15, 27), WhiteIconColor);
                        }
                    }
                }
                // Zeros between nonzero digits are drawn because HasDigitalDrawn stays true after
                // the first nonzero digit.
                if(HasDigitalDrawn || pos == 0)
                {
                    // Every glyph is drawn twice, first in black offset by one pixel as a shadow
                    // and then in white; digit glyphs are 15 by 27 cells at atlas row 1888, with
                    // source X equal to the digit times 15.
                    spriteBatch.Draw(screenManager.GGRes.t_mega, ViaScore + Vector2.One, new Rectangle(ScoreDigits[pos] * 15, 1888, 15, 27), Color.Black);
                    spriteBatch.Draw(screenManager.GGRes.t_mega, ViaScore, new Rectangle(ScoreDigits[pos] * 15, 1888, 15, 27), WhiteIconColor);
                }
            }
            #endregion

            //Gamer Picture
            #region Gamer Picture
            spriteBatch.Draw(screenManager.FadeTexture, new Rectangle(InterfaceDestRect.Left - 1, InterfaceDestRect.Y + 30, 68, 68), new Color(screenManager.PlayerColors[index].X, screenManager.PlayerColors[index].Y, screenManager.PlayerColors[index].Z, 1f));
            // The picture is drawn 2 px inside a 68 by 68 square tinted with the player's colour,
            // which leaves a coloured border.
            spriteBatch.Draw(screenManager.StoredGamerProfile[index].GamerPicture, new Vector2(InterfaceDestRect.Left + 1, InterfaceDestRect.Y + 32), new Color(1f, 1f, 1f, 1f));
            #endregion

            //Score Multiplier
            #region Score Multiplier
            int TotalMultiplier = ScoreMultiplier * screen.DifficultyScoreMultiplier;
            // The shown multiplier is the player multiplier times the difficulty multiplier. For 4
            // × 3 = 12 the units digit 2 is drawn first, then the tens digit 1 goes 16 px to its
            // left and the sign moves 16 px left to make room.
            Vector2 MultiplierPosition = new Vector2(InterfaceDestRect.Right - 49, InterfaceDestRect.Top + 34);
            Rectangle MultiplierSignSource = new Rectangle(166, 1904, 16, 16);
            Vector2 MultiplierSignPosition = new Vector2(MultiplierPosition.X, MultiplierPosition.Y + 6);
            Vector2 MultiplierDigitPosition = new Vector2(MultiplierPosition.X + 16, MultiplierPosition.Y);
            // Modulo 10 keeps only the units digit, so a value of 10 or more still indexes a glyph
            // from 0 to 9.
            Rectangle MultiplierDigitSource = new Rectangle(TotalMultiplier % 10 * 15, 1888, 15, 27);
            spriteBatch.Draw(screenManager.GGRes.t_mega, MultiplierDigitPosition + Vector2.One, MultiplierDigitSource, BlackIconColor);
            spriteBatch.Draw(screenManager.GGRes.t_mega, MultiplierDigitPosition, MultiplierDigitSource, WhiteIconColor);
            if (TotalMultiplier >= 10)
            {
                MultiplierSignPosition.X -= 16;
                // Dividing by 10 and truncating gives the tens digit; the layout has room for two
                // digits.
                MultiplierDigitSource.X = (int)(TotalMultiplier / 10f) * 15;
                spriteBatch.Draw(screenManager.GGRes.t_mega, MultiplierDigitPosition + new Vector2(-15, 1), MultiplierDigitSource, BlackIconColor);
                spriteBatch.Draw(screenManager.GGRes.t_mega, MultiplierDigitPosition + new Vector2(-16, 0), MultiplierDigitSource, WhiteIconColor);
            }
            spriteBatch.Draw(screenManager.GGRes.t_mega, MultiplierSignPosition + Vector2.One, MultiplierSignSource, BlackIconColor);
            spriteBatch.Draw(screenManager.GGRes.t_mega, MultiplierSignPosition, MultiplierSignSource, WhiteIconColor);
            #endregion

            //Owned Stars
            #region Owned Stars
            for (int i = 0; i < Stars; i++)
            {
                // All owned stars share the same pulse, driven by NewStarTime through Oak.SinScale
                // with 60. scaleDifference pixels are added on each side, so a scaleFraction of 1
                // makes each icon 26 px instead of 16.
                float scaleFraction = (Oak.SinScale(NewStarTime, 60) * 0.5f + 1f);
                // Truncating to int keeps the destination rectangle on whole pixels.
                int scaleDifference = (int)(scaleFraction * 5);
                spriteBatch.Draw(screenManager.GGRes.t_mega, new Rectangle((int)InterfaceStarsOwnedFirstCenter.X - scaleDifference, (int)InterfaceStarsOwnedFirstCenter.Y - scaleDifference + i * 16, 16 + scaleDifference * 2, 16 + scaleDifference * 2),
                new Rectangle(166, 1888, 16, 16), new Color(1, 0.9f, 0, 1f * alpha));
            }
            #endregion

            //Weapon Icon * Name
            #region Weapon Icon + Name
            Color WeaponIconTransparent = new Color(1, 1, 1, 1f * alpha);
            // Reloading takes priority over switching; the weapon name is shown only while
            // switching. Setting A directly overrides the base alpha of 0.8 with 255 or 80.
            if (SelectedWeapon.ReloadTimeLeft > 0)
            {
                // Toggling when the timer modulo 5 is 2 flips visibility once every five frames
                // while the timer runs.
                if (SelectedWeapon.ReloadTimeLeft % 5 == 2)
                    WeaponBlinkShow = !WeaponBlinkShow;
                // When neither timer runs, the icon keeps the last alpha set before this block,
                // about 204.
                WeaponIconTransparent.A = (byte)(WeaponBlinkShow ? 255 : 80);
            }
            else if (SwitchTimeLeft > 0)
            {
                if (SwitchTimeLeft % 5 == 2)
                    WeaponBlinkShow = !WeaponBlinkShow;
                WeaponIconTransparent.A = (byte)(WeaponBlinkShow ? 255 : 80);
                Vector2 NamePosition = Vector2.Zero;
                // NameGap is a 4 pixel gap between the panel and the weapon name, which is placed
                // above or below the panel depending on the corner.
                float NameGap = 4;
                // The name's measured width lets the right-hand corners right-align it with the
                // panel.
                float width = font.MeasureString(Weapon.Attr[(int)SelectedWeapon.WpnType].Name).X;
                // The name goes below the panel for top corners and above it for bottom corners,
                // so it never leaves the safe area.
                switch (index)
                {
                    case 0://upper left
                        NamePosition.X = InterfaceDestRect.X;
                        NamePosition.Y = InterfaceDestRect.Bottom + NameGap;
                        break;
                    case 1://bottom left
                        NamePosition.X = InterfaceDestRect.X;
                        NamePosition.Y = InterfaceDestRect.Top - NameGap - font.LineSpacing;
                        break;
                    case 2://upper right
                        NamePosition.X = InterfaceDestRect.Right - width;
                        NamePosition.Y = InterfaceDestRect.Bottom + NameGap;
                        break;
                    case 3://bottom right
                        NamePosition.X = InterfaceDestRect.Right - width;
                        NamePosition.Y = InterfaceDestRect.Top - NameGap - font.LineSpacing;
                        break;
                }
                spriteBatch.DrawString(font, Weapon.Attr[(int)SelectedWeapon.WpnType].Name, NamePosition, WhiteIconColor);
            }
            // Weapon icons are 80 by 40 tiles in one atlas row, starting at X 206 and indexed by
            // IconTile.
            spriteBatch.Draw(screenManager.GGRes.t_mega, new Rectangle(InterfaceDestRect.Left + 2, InterfaceDestRect.Top + 98, 80, 40), new Rectangle(206 + 80 * Weapon.Attr[(int)SelectedWeapon.WpnType].IconTile, 1876, 80, 40), WeaponIconTransparent);
            // The same bar graphic frames the icon on both sides; the left copy is flipped
            // horizontally.
            spriteBatch.Draw(screenManager.GGRes.t_mega, new Rectangle(InterfaceDestRect.Right - 10, InterfaceDestRect.Top + 98, 8, 40), new Rectangle(182, 1876, 8, 40), new Color(1, 1, 1, 0.5f * alpha));
            spriteBatch.Draw(screenManager.GGRes.t_mega, new Rectangle(InterfaceDestRect.Left + 2, InterfaceDestRect.Top + 98, 8, 40), new Rectangle(182, 1876, 8, 40), new Color(1, 1, 1, 0.5f * alpha), 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 0);
            #endregion

            //Ammo:
            #region Ammo
            Vector2 ViaAmmo;
            // Layout from left to right: slots 4 and 3 show ammo left, slot 2 shows a separator
            // glyph, and slots 1 and 0 show the weapon's maximum ammo.
            for (int pos = 4; pos >= 0; pos--)//will always draw last digit "0" (thats why >=0)
            {
                ViaAmmo = new Vector2(InterfaceDestRect.Right - 19 - pos * 15, InterfaceDestRect.Top + 139);
                // The separator comes from a different atlas spot (X 190, row 1876) from the digit
                // glyphs.
                if (pos == 2)
                {
                    spriteBatch.Draw(screenManager.GGRes.t_mega, ViaAmmo + Vector2.One, new Rectangle(190, 1876, 15, 27), BlackIconColor);
                    spriteBatch.Draw(screenManager.GGRes.t_mega, ViaAmmo, new Rectangle(190, 1876, 15, 27), WhiteIconColor);
                }
                else if (pos < 2)
                {
                    // Slots 1 and 0 read AmmoMaxDigits at the same index, so index 0 is the
                    // rightmost digit.
                    spriteBatch.Draw(screenManager.GGRes.t_mega, ViaAmmo + Vector2.One, new Rectangle(Weapon.Attr[(int)SelectedWeapon.WpnType].AmmoMaxDigits[pos] * 15, 1888, 15, 27), BlackIconColor);
                    spriteBatch.Draw(screenManager.GGRes.t_mega, ViaAmmo, new Rectangle(Weapon.Attr[(int)SelectedWeapon.WpnType].AmmoMaxDigits[pos] * 15, 1888, 15, 27), WhiteIconColor);
                }
                else if (pos > 2)
                {                       
                    // Slots 4 and 3 map to AmmoLeftDigits indices 1 and 0.
                    spriteBatch.Draw(screenManager.GGRes.t_mega, ViaAmmo + Vector2.One, new Rectangle(SelectedWeapon.AmmoLeftDigits[pos - 3] * 15, 1888, 15, 27), BlackIconColor);
                    spriteBatch.Draw(screenManager.GGRes.t_mega, ViaAmmo, new Rectangle(SelectedWeapon.AmmoLeftDigits[pos - 3] * 15, 1888, 15, 27), WhiteIconColor);
                }
            }
            #endregion

            //Stars Needed
            for (int i = 0; i < Weapon.Attr[(int)SelectedWeapon.WpnType].Cost; i++)
                spriteBatch.Draw(screenManager.GGRes.t_mega, new Rectangle(InterfaceDestRect.Left + 2 + i * 16, InterfaceDestRect.Top + 171, 16, 16),
                    new Rectangle(166, 1888, 16, 16), new Color(0.8f, 0.8f, 0.8f, 1f * alpha));

            //Arrow
            #region Draw Arrow to nearest enemy
            if (screen.ai.EnemiesToUpdate.Count < 4)
            {
                // The player's ground point (Y 0) is projected to screen pixels so the arrow
                // starts under the player whatever its height.
                Vector3 posi = screenManager.GraphicsDevice.Viewport.Project(new Vector3(Position.X, 0, Position.Z), screen.camera.Projection, screen.camera.View, Matrix.Identity);
                Vector2 PlayerProjPos = new Vector2(posi.X, posi.Y);
                Enemy ClosestVictim = null;
                // Enemies farther than 100000 units are never chosen; if none is closer, no arrow
                // is drawn.
                float ClosestVictimDist = 100000.0f;
                // Distance is full 3D, but the arrow angle below uses only the X and Z difference.
                foreach (Enemy e in screen.ai.EnemiesToUpdate)
                {
                    float tempdist = Vector3.Distance(Position, e.Position);
                    if (tempdist < ClosestVictimDist)
                    {
                        ClosestVictimDist = tempdist;
                        ClosestVictim = e;
                    }
                }
                if (ClosestVictim != null)
                {
                    Vector2 ArrowToVictim = Oak.V3toV2(ClosestVictim.Position - Position);
                    // Rotation is atan2 of the world X/Z difference. The origin (-32,16) sits left
                    // of the sprite, so the arrow is drawn pushed out from the player toward the
                    // target, at 0.6 scale.
                    spriteBatch.Draw(screenManager.GGRes.t_mega, PlayerProjPos, new Rectangle(0, 1832, 32, 32), new Color(210, 35, 35), (float)Math.Atan2(ArrowToVictim.Y, ArrowToVictim.X), new Vector2(-32, 16), 0.6f, SpriteEffects.None, 0);
                }
            }
            #endregion
        }
        /// <summary>
        /// Takes damage from the shared health pool that all players lose together. Once the pool
        /// is empty, the failure timer blocks any further changes until something resets it to -1.
        /// </summary>
        void DamageGlobalHealth(int Damage)
        {
            //global health damage.
            if (screen.MapAlreadyFailedTimer != -1) return;
            // Zero or negative damage is ignored, so rounding down a small scaled hit cannot heal
            // the pool.
            if (Damage > 0)
            {
                screen.GlobalPlayerHealth -= Damage;
                // The first hit that takes the pool to 0 or below clamps it to 0 and starts a
                // failure sequence of 180 frames (3 × 60).
                if (screen.GlobalPlayerHealth <= 0)
                {
                    screen.GlobalPlayerHealth = 0;
                    screen.MapAlreadyFailedTimer = 3 * 60;
                    // One explosion is spawned per joined player, but every one is placed at this
                    // player's position at height 64.
                    for (int i = 0; i < GameLimits.MaxPlayers; i++)
                        if (screenManager.PlayerIsInGame[i])
                            screen.particleEffectManager.CreateExplosion(new Vector3(Position.X, 64, Position.Z), 64);
                    screen.animTextManager.AddMessage(AnimatedTextManager.AnimatedMessage.WaveFailed);
                    screen.soundBank.PlayCue("Game Over");
                }
            }
        }
        /// <summary>
        /// Draws the first mesh of the shield model at the player's position, scaled uniformly by
        /// PlayerShieldScale, and is shown both while active and while fading.
        /// </summary>
        public void DrawMyShield(Effect effect)
        {
            if (PlayerShieldIsActive || PlayerShieldIsFading)
            {
                // Scale comes before translation, so the shield grows around the player rather
                // than around the world origin.
                effect.Parameters["World"].SetValue(Matrix.CreateScale(PlayerShieldScale) * Matrix.CreateTranslation(Position));
                effect.Parameters["TransparencyAdjust"].SetValue(1f);
                // The given effect is assigned to the shared shield mesh part each call, so
                // whichever effect was assigned last stays on the model.
                screenManager.GGRes.m_player_shield.Meshes[0].MeshParts[0].Effect = effect;
                screenManager.GGRes.m_player_shield.Meshes[0].Draw();
            }
        }
        /// <summary>
        /// Restarts at scale 1 and clears fading, so a new shield cancels any fade still in
        /// progress.
        /// </summary>
        public void ActivateShield()
        {
            PlayerShieldScale = 1.0f;
            PlayerShieldIsActive = true;
            PlayerShieldIsFading = false;
        }
        #endregion
        #region Area Stuff
        /// <summary>
        /// Keeps InArea current. It does nothing while the player stays inside the current area's
        /// box; after leaving, it tries the areas reached through the current area's exits and
        /// falls back to the nearest area.
        /// </summary>
        void CheckIfMoveToNewArea()
        {
                // Position is reduced to X/Z before the box test, so height never affects which
                // area the player is in.
                if (!Oak.PositionInsideAABB2D(Oak.V3toV2(Position), InArea.AABB))
                {
                    LevelFileData.Area NewArea = null;
                    // The first exit whose target box contains the player wins, even if several
                    // target boxes overlap.
                    foreach(LevelFileData.Exit MyExit in InArea.MyExits)
                    {
                        if(Oak.PositionInsideAABB2D(Oak.V3toV2(Position), MyExit.ToArea.AABB))
                        {
                            NewArea = MyExit.ToArea;
                            InArea = NewArea;
                            break;
                        }
                    }
                    //ERROR - PLAYER INSIDE AREA NOT IN SIGHT, PLAYER HAS NO AREA ASSIGNED!
                    if (NewArea == null)
                    {
                        // The fallback searches by the player's own position, while the off-camera
                        // case in UpdateLogic searches by the camera target.
                        InArea = screen.GetClosestAreaAtPosition(Position);
                    }
                }
        }
        #endregion
    }
}
