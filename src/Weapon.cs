/*
 * Keeps a static table of stats for each weapon type, plus a per-shooter weapon object that tracks
 * fire rate, spread, recoil, magazine and reload timing against that table. SetupWeaponAttributes
 * fills Attr. Every instance method looks up Attr by its WpnType, so the table must be filled
 * before any Weapon is built. Update lowers the countdowns and recoil and finishes reloads. Fire
 * checks those countdowns, sends shots from each mounted weapon position through SpawnProjectile
 * (a ray cast or a projectile-manager spawn), then starts the next delay. Reload and
 * CheckIfAutoReload decide when a magazine refills and, for players, charge Stars for weapons with
 * a Cost.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion
namespace PhysCoop
{
    /// <summary>
    /// Each instance belongs to one Character, its Shooter. The working fields are per instance,
    /// while all stats are read from the shared static Attr.
    /// </summary>
    public class Weapon
    {
        //Weapon Prefab
        public enum WeaponType { Machinegun, Shotgun, Lasergun, Blaster, Gaussgun, Rocketlauncher,
            E01_RedLaser, E02_Rocket, E03_YellowArchLaser, E04_SniperGauss, E05_Gauss, E09_BigYellowBlaster, E10_Rocket, E11_4Gauss, E12_RedBlaster}
        /// <summary>
        /// The length comes from the enum's name count, so a new WeaponType value gets a slot here,
        /// and SetupWeaponAttributes must fill it.
        /// </summary>
        public static Attributes[] Attr = new Attributes[Enum.GetNames(typeof(WeaponType)).Length];
        public enum WeaponFFAmount { Low = 1, Medium = 5, High = 10 }
        /// <summary>
        /// One instance per weapon type, shared by every Weapon of that type through Attr. Changing
        /// a field changes it for all of them.
        /// </summary>
        public class Attributes
        {
            public string Name;
            public int Damage;
            public int ProjectilesFired;
            public float SpreadBaseMin; //Stationary Spread
            public float SpreadBaseMax; //Moving Spread
            public float MovementSpeedMultiplier; //How well does the movement speed affect spread
            /// <summary>
            /// Counted in Update calls. Fire loads it into FireDelayRemaining, which Update lowers
            /// by one per call.
            /// </summary>
            public int TimeBetweenFire;
            public float RecoilSpreadPerFire;
            public float MaxRecoilSpread;
            public float RecoilSpreadRecovery; //Per Frame
            public int MagazineCapacity; //30 for mg
            /// <summary>
            /// Loaded into ReloadTimeLeft by Reload and counted down by Update. The magazine
            /// refills only when that countdown reaches zero.
            /// </summary>
            public int ReloadTime;
            /// <summary>
            /// For ballistic weapons this is the length of the ray cast. Otherwise it is passed on
            /// to the projectile manager.
            /// </summary>
            public int Range;
            public Model PlayerWeaponModel;
            /// <summary>
            /// Stars charged to a player on each Reload. A nonzero Cost also makes a player's
            /// weapon start empty in ChangeType and turns off auto-reload in CheckIfAutoReload.
            /// </summary>
            public int Cost;
            public ProjectileManager.ProjectileType ProjectileSpawnType;
            public int IconTile; //Store location on weapons texture (AMMO)
            /// <summary>
            /// Chooses a ray cast instead of a spawned projectile, and turns on the gun flame and
            /// shell debris in Fire. ChangeType keeps enemies off ballistic types.
            /// </summary>
            public bool IsBallistic;
            public Vector3 GunFlameScale;
            /// <summary>
            /// Added to the local Z of the mount's spawn position before the aim rotation is
            /// applied, so a negative value moves the projectile origin back along the barrel.
            /// </summary>
            public float ProjectileSpawnPosOffset;
            public float BeamLength; //Non-ballistic only
            public string FireSound;
            public WeaponFFAmount FFAmount;

            /// <summary>
            /// SetupWeaponAttributes replaces this with a new array for each type, filled from
            /// MagazineCapacity by Oak.ValueIntoDigitSlots. Weapons copy it into AmmoLeftDigits on
            /// reset and when a reload completes.
            /// </summary>
            public int[] AmmoMaxDigits = new int[2];
        }
        /// <summary>
        /// Used below as the ReloadTime of E11_4Gauss, so that enemy reloads in 100 Update calls
        /// instead of the usual 120.
        /// </summary>
        public const int SWITCHTIME = 100;
        //Weapon Object
        public WeaponType WpnType;
        #region Working Variables
        /// <summary>
        /// In radians, kept between 0 and MaxRecoilSpread. Fire raises it after each shot and
        /// Update lowers it every call.
        /// </summary>
        public float CurrentRecoilSpread;
        /// <summary>
        /// Fire returns without shooting while this is above zero.
        /// </summary>
        public int FireDelayRemaining;
        /// <summary>
        /// A value above zero means a reload is in progress. Update refills the magazine on the
        /// call that brings it to zero.
        /// </summary>
        public int ReloadTimeLeft;
        public int BulletsLeftInMagazine;
        /// <summary>
        /// Recomputed on every Update from the shooter's current speed, so it reflects the latest
        /// frame only.
        /// </summary>
        public float BaseSpread; //Depends on player movement
        public Character Shooter;
        /// <summary>
        /// Has its own array. CopyTo copies values into it, so writing digits here never alters the
        /// shared AmmoMaxDigits.
        /// </summary>
        public int[] AmmoLeftDigits = new int[2];
        #endregion
        /// <summary>
        /// Delegates to ChangeType, so building a weapon and switching its type go through the same
        /// reset.
        /// </summary>
        public Weapon(Character shooter, WeaponType type)
        {
            ChangeType(shooter, type);
        }
        public void ChangeType(Character shooter, WeaponType type)
        {
            // An enemy asking for a ballistic type gets E01_RedLaser instead. The ballistic branch
            // of Fire relies on this because it casts Shooter to Player.
            if (shooter is Enemy)
                if (Attr[(int)type].IsBallistic)
                    type = WeaponType.E01_RedLaser;
            Shooter = shooter;
            WpnType = type;

            //RESET
            BulletsLeftInMagazine = Attr[(int)WpnType].MagazineCapacity;
            Attr[(int)WpnType].AmmoMaxDigits.CopyTo(AmmoLeftDigits, 0);
            CurrentRecoilSpread = 0;
            FireDelayRemaining = 0;
            ReloadTimeLeft = 0;
            BaseSpread = 0;

            if (shooter is Player)
            {
                // A player switching to a paid weapon gets an empty magazine with its digits set
                // to 0. For example, Lasergun (Cost 1) starts at 0 bullets, and CheckIfAutoReload
                // never refills it, so only an explicit Reload that pays the Cost fills it.
                if (Attr[(int)WpnType].Cost > 0)
                {
                    BulletsLeftInMagazine = 0;
                    Oak.ValueIntoDigitSlots(ref AmmoLeftDigits, 0);
                }
            }
        }
        public void Update()
        {
            // The shooter's speed as a fraction of its maximum picks a point between the two
            // spreads. For Machinegun (2° and 5°), standing still gives 2° and half speed gives
            // 3.5°.
            BaseSpread = MathHelper.Lerp(Attr[(int)WpnType].SpreadBaseMin, Attr[(int)WpnType].SpreadBaseMax,
                (Shooter.MoveVector.Length() / Shooter.MaxMovementSpeed));
            // Recovery runs before any Fire in the same frame. With Machinegun's 0.2° recovery, 1°
            // of recoil falls to 0.8°. The clamp stops it going below zero.
            CurrentRecoilSpread = MathHelper.Clamp(CurrentRecoilSpread - Attr[(int)WpnType].RecoilSpreadRecovery,
                0, Attr[(int)WpnType].MaxRecoilSpread);
            if (FireDelayRemaining > 0)
                FireDelayRemaining--;

            // The shooter's switch timer is counted down here, so it only runs while this weapon's
            // Update is being called.
            if (Shooter.SwitchTimeLeft > 0)
                Shooter.SwitchTimeLeft--;
            if (ReloadTimeLeft > 0)
            {
                ReloadTimeLeft--;
                // Reaching zero completes the reload: the magazine is refilled and the digit
                // display restored.
                if (ReloadTimeLeft == 0)
                {
                    BulletsLeftInMagazine = Attr[(int)WpnType].MagazineCapacity;
                    // A shot cannot follow a finished reload at once. The normal fire delay must
                    // pass first.
                    FireDelayRemaining = Attr[(int)WpnType].TimeBetweenFire;
                    Attr[(int)WpnType].AmmoMaxDigits.CopyTo(AmmoLeftDigits, 0);
                }
            }
            // WeaponRed is true exactly while the shooter is switching or reloading, which are two
            // of the conditions under which Fire refuses to shoot.
            if (Shooter.SwitchTimeLeft > 0 || ReloadTimeLeft > 0)
                Shooter.WeaponRed = true;
            else Shooter.WeaponRed = false;
        }
        public void Fire()
        {
            // Any running fire delay, reload or switch blocks the shot completely, and the
            // magazine and recoil are left unchanged.
            if (FireDelayRemaining > 0)
                return;
            if (ReloadTimeLeft > 0)
                return;
            if (Shooter.SwitchTimeLeft > 0)
                return;

            // Pulling the trigger on an empty magazine fires nothing. It only tries an
            // auto-reload, which applies to enemies and to free player weapons.
            if (BulletsLeftInMagazine == 0)
            {
                CheckIfAutoReload();
            }
            else
            {
                //Fire and create projectiles etc
                Shooter.screen.soundBank.PlayCue(Attr[(int)WpnType].FireSound);
                // Each mounted position fires its own set of projectiles. A shooter with two
                // mounts and a shotgun emits 2 × 6 = 12 pellets, each with its own random
                // deviation.
                foreach(Character.MountedWeaponPosition mwp in Shooter.MountedWeapons)
                {
                    // The aim angle becomes a rotation about Y, which turns each mount's local
                    // offsets (spawn point, shell ejection) into world space around
                    // Shooter.Position.
                    float rot = Oak.V2ToAngle(Shooter.AimDir);
                    Matrix mat = Matrix.CreateRotationY(rot);
                    // Only ballistic weapons draw the muzzle flame and eject a shell. The flame's
                    // opacity is set to full on the player for this shot.
                    if (Attr[(int)WpnType].IsBallistic)
                    {
                        (Shooter as Player).WeaponFlameTransparency = 1f;
                        Vector3 pos = Shooter.Position + Vector3.Transform(mwp.SpawnPosition, mat);
                        // The flame size varies randomly from 0.75 to 1.25 times GunFlameScale,
                        // and the flame gets a random whole-degree roll from 0 to 359.
                        Vector3 scale = Attr[(int)WpnType].GunFlameScale * (0.75f + 0.5f * (float)Shooter.screen.rnd.NextDouble());
                        Shooter.screen.particleEffectManager.GunFlameBeams.UpdateBeam(
                            mwp.GunFlameIndex, pos, rot, scale, (Shooter as Player).WeaponFlameTransparency,
                            MathHelper.ToRadians((float)Shooter.screen.rnd.Next(360)));
                        Shooter.screen.particleEffectManager.ShellDebrisSystem.CreateDebris(Shooter.Position+Vector3.Transform(mwp.ShellEjectOrigin, mat),
                            Vector3.Transform(Shooter.screen.particleEffectManager.RndDirVariation(mwp.ShellEjectDirection, 0.2f), mat) * 3, 0, 1f, 0.02f, rot,
                            .5f * ((float)Shooter.screen.rnd.NextDouble()-0.5f), false);
                    }
                    // Every projectile uses the same total spread of BaseSpread plus recoil.
                    // SpawnProjectile picks a separate deviation for each one.
                    for (int i = 0; i < Attr[(int)WpnType].ProjectilesFired; i++)
                        SpawnProjectile(this.BaseSpread + CurrentRecoilSpread,
                            Shooter.Position + Vector3.Transform(mwp.SpawnPosition + new Vector3(0, 0, Attr[(int)WpnType].ProjectileSpawnPosOffset), mat));
                }

                // Exactly one round is used per Fire call, whatever the number of mounts or
                // projectiles. A shotgun blast of 6 pellets costs 1 of its 8 rounds.
                BulletsLeftInMagazine -= 1;
                // Checking right after the decrement means the last round starts an auto-reload at
                // once, instead of on the next trigger pull.
                CheckIfAutoReload();

                // This must come after CheckIfAutoReload, because Reload sets FireDelayRemaining
                // to zero. Setting it here keeps the normal delay between shots.
                FireDelayRemaining = Attr[(int)WpnType].TimeBetweenFire;

                // Recoil grows per shot up to its cap. For Machinegun, three quick shots add 1.5°,
                // minus whatever Update recovers between them, with an 8° ceiling.
                CurrentRecoilSpread = MathHelper.Min(CurrentRecoilSpread + Attr[(int)WpnType].RecoilSpreadPerFire,
                    Attr[(int)WpnType].MaxRecoilSpread);

                // Only players have the digit display updated per shot. Enemies keep the digits
                // from the last reset or reload.
                if(Shooter is Player)
                    Oak.ValueIntoDigitSlots(ref AmmoLeftDigits, BulletsLeftInMagazine);
            }
        }
        public void CheckIfAutoReload()
        {
            // Nothing happens while rounds remain. This is called both from Fire and after every
            // shot.
            if (BulletsLeftInMagazine == 0)
            {
                if (Shooter is Player)
                {
                    if (Attr[(int)WpnType].Cost == 0) //Only free weapon ammo autoreload on empty
                        Reload();
                }
                else Reload();
            }
        }
        public void Reload()
        {
            // A running reload is never restarted, and a full magazine is not reloaded. A player
            // also pays nothing in either case.
            if (ReloadTimeLeft > 0 || BulletsLeftInMagazine == Attr[(int)WpnType].MagazineCapacity)
                return;
            if (Shooter is Player)
            {
                var p = (Shooter as Player);
                // If the player has too few Stars, only a sound cue plays and no reload starts.
                // For example, Rocket costs 2, so a player with 1 Star cannot reload it.
                if (Attr[(int)WpnType].Cost > p.Stars)
                {
                    Shooter.screen.soundBank.PlayCue("NoStarsToBuy");
                    return;
                }
                // Free weapons skip the charge. Paid ones deduct Cost from Stars and show an
                // effect from the interface star position with the new total and the amount spent.
                if (Attr[(int)WpnType].Cost > 0)
                {
                    p.Stars -= Attr[(int)WpnType].Cost;
                    Shooter.screen.particleEffectManager.Create2D_BuyReloadEffect(p.InterfaceStarsOwnedFirstCenter, p.Stars, Attr[(int)WpnType].Cost);
                }
                Shooter.screen.soundBank.PlayCue("Reload");
            }
            // Starting a reload cancels any weapon switch and fire delay. The refill itself
            // happens later in Update, after ReloadTime calls, which is 120 for most types.
            Shooter.SwitchTimeLeft = 0;
            FireDelayRemaining = 0;
            ReloadTimeLeft = Attr[(int)WpnType].ReloadTime;
        }
        /// <summary>
        /// Shoots one projectile or ray from Origin in the shooter's aim direction, turned by a
        /// random angle within TotalSpread.
        /// </summary>
        public void SpawnProjectile(float TotalSpread, Vector3 Origin)
        {
            // The deviation is picked uniformly between minus and plus the total spread, so the
            // full cone is twice TotalSpread wide.
            float deviation = MathHelper.Lerp(-TotalSpread, TotalSpread,
                (float)Shooter.screen.rnd.NextDouble());
            // Rotating the 2D aim vector about Z turns it by the deviation in the ground plane.
            // Normalizing keeps it a unit vector, so Range is the full distance.
            Vector2 direction = Vector2.Transform(Shooter.AimDir, Matrix.CreateRotationZ(deviation));
            direction.Normalize();
            // A ballistic shot is resolved right away by a ray cast in 2D from the origin to
            // origin + direction × Range (2000 units for the Machinegun). Other weapons spawn a
            // projectile carrying the type, damage and range.
            if (Attr[(int)WpnType].IsBallistic)
                Shooter.screen.SpecialRayCast(Origin.V3toV2(), Origin.V3toV2()+direction*Attr[(int)WpnType].Range, this, -1, null);
            else Shooter.screen.ProjectilesManager.SpawnProjectile(this.Shooter, Attr[(int)WpnType].ProjectileSpawnType,
                Attr[(int)WpnType].Damage, Origin, direction, Attr[(int)WpnType].Range);
        }
        /// <summary>
        /// Fills every slot of Attr, one new Attributes per WeaponType. It must run before any
        /// Weapon is constructed or used. Spreads and recoil values are converted from degrees to
        /// radians here.
        /// </summary>
        public static void SetupWeaponAttributes(ScreenManager sm)
        {
            Attributes at;
            at = new Attributes(); //Machinegun
            at.Name = "Machinegun";
            at.FFAmount = WeaponFFAmount.Low; at.Damage = 5; at.ProjectilesFired = 1; at.SpreadBaseMin = MathHelper.ToRadians(2); at.SpreadBaseMax = MathHelper.ToRadians(5);
            at.MovementSpeedMultiplier = 1; at.TimeBetweenFire = 10; at.RecoilSpreadPerFire = MathHelper.ToRadians(0.5f);
            at.MaxRecoilSpread = MathHelper.ToRadians(8); at.RecoilSpreadRecovery = MathHelper.ToRadians(0.2f); at.MagazineCapacity = 30; at.ReloadTime = 120; at.Range = 2000;
            at.PlayerWeaponModel = sm.GGRes.m_player_machinegun; at.Cost = 0;
            at.ProjectileSpawnType = ProjectileManager.ProjectileType.Laser;
            // The digit array is built per type from the magazine capacity, 30 here, and later
            // copied into each weapon's own AmmoLeftDigits.
            at.AmmoMaxDigits = new int[2]; Oak.ValueIntoDigitSlots(ref at.AmmoMaxDigits, at.MagazineCapacity);
            at.FireSound = "Machinegun_Fire";
            // Only Machinegun and Shotgun are ballistic. They are also the only entries with a
            // nonzero GunFlameScale, which Fire uses for the flame.
            at.IconTile = 0; at.IsBallistic = true; at.GunFlameScale = new Vector3(48, 48, 50);
            at.ProjectileSpawnPosOffset = 0; at.BeamLength = 0;
            Attr[(int)WeaponType.Machinegun] = at;

            at = new Attributes(); //Shotgun
            at.Name = "Shotgun";
            // Six pellets per shot at 7° to 10° of spread, with no recoil, and one of the eight
            // rounds used per shot.
            at.FFAmount = WeaponFFAmount.Low; at.Damage = 5; at.ProjectilesFired = 6; at.SpreadBaseMin = MathHelper.ToRadians(7); at.SpreadBaseMax = MathHelper.ToRadians(10);
            at.MovementSpeedMultiplier = 1; at.TimeBetweenFire = 70; at.RecoilSpreadPerFire = MathHelper.ToRadians(0);
            at.MaxRecoilSpread = MathHelper.ToRadians(0); at.RecoilSpreadRecovery = MathHelper.ToRadians(0); at.MagazineCapacity = 8; at.ReloadTime = 120; at.Range = 2000;
            at.PlayerWeaponModel = sm.GGRes.m_player_shotgun; at.Cost = 0;
            at.ProjectileSpawnType = ProjectileManager.ProjectileType.Laser;
            at.AmmoMaxDigits = new int[2]; Oak.ValueIntoDigitSlots(ref at.AmmoMaxDigits, at.MagazineCapacity);
            at.FireSound = "Shotgun_Fire";
            at.IconTile = 1; at.IsBallistic = true; at.GunFlameScale = new Vector3(48, 48, 50);
            at.ProjectileSpawnPosOffset = 0; at.BeamLength = 0;
            Attr[(int)WeaponType.Shotgun] = at;

            at = new Attributes(); //Lasergun
            at.Name = "Laser";
            at.FFAmount = WeaponFFAmount.Medium; at.Damage = 15; at.ProjectilesFired = 1; at.SpreadBaseMin = MathHelper.ToRadians (2.5f); at.SpreadBaseMax = MathHelper.ToRadians(4);
            at.MovementSpeedMultiplier = 1; at.TimeBetweenFire = 25; at.RecoilSpreadPerFire = MathHelper.ToRadians(0.1f);
            at.MaxRecoilSpread = MathHelper.ToRadians(5); at.RecoilSpreadRecovery = MathHelper.ToRadians(0.2f); at.MagazineCapacity = 30; at.ReloadTime = 120; at.Range = 2000;
            // Cost 1 makes this a paid weapon for players: it starts empty in ChangeType and must
            // be bought back with Stars on every Reload.
            at.PlayerWeaponModel = sm.GGRes.m_player_lasergun; at.Cost = 1;
            at.ProjectileSpawnType = ProjectileManager.ProjectileType.Laser;
            at.AmmoMaxDigits = new int[2]; Oak.ValueIntoDigitSlots(ref at.AmmoMaxDigits, at.MagazineCapacity);
            at.FireSound = "Lasergun_Fire";
            // Non-ballistic, so it spawns a projectile instead of casting a ray and draws no
            // flame, which is why the scale is zero.
            at.IconTile = 2; at.IsBallistic = false; at.GunFlameScale = new Vector3(0, 0, 0);
            at.ProjectileSpawnPosOffset = -24; at.BeamLength = 32; 
            Attr[(int)WeaponType.Lasergun] = at;

            at = new Attributes(); //Blaster
            at.Name = "Blaster";
            at.FFAmount = WeaponFFAmount.Medium; at.Damage = 7; at.ProjectilesFired = 4; at.SpreadBaseMin = MathHelper.ToRadians(10.5f); at.SpreadBaseMax = MathHelper.ToRadians(10.5f);
            at.MovementSpeedMultiplier = 1; at.TimeBetweenFire = 50; at.RecoilSpreadPerFire = MathHelper.ToRadians(0);
            at.MaxRecoilSpread = MathHelper.ToRadians(0); at.RecoilSpreadRecovery = MathHelper.ToRadians(0); at.MagazineCapacity = 15; at.ReloadTime = 120; at.Range = 2000;
            at.PlayerWeaponModel = sm.GGRes.m_player_blaster; at.Cost = 1;
            at.ProjectileSpawnType = ProjectileManager.ProjectileType.Blaster;
            at.AmmoMaxDigits = new int[2]; Oak.ValueIntoDigitSlots(ref at.AmmoMaxDigits, at.MagazineCapacity);
            at.FireSound = "Blaster_Fire";
            at.IconTile = 3; at.IsBallistic = false; at.GunFlameScale = new Vector3(0, 0, 0);
            at.ProjectileSpawnPosOffset = -12; at.BeamLength = 20;
            Attr[(int)WeaponType.Blaster] = at;

            at = new Attributes(); //Gaussgun
            at.Name = "Gauss";
            at.FFAmount = WeaponFFAmount.Medium; at.Damage = 17; at.ProjectilesFired = 1; at.SpreadBaseMin = MathHelper.ToRadians(1); at.SpreadBaseMax = MathHelper.ToRadians(3);
            at.MovementSpeedMultiplier = 1; at.TimeBetweenFire = 20; at.RecoilSpreadPerFire = MathHelper.ToRadians(0.2f);
            at.MaxRecoilSpread = MathHelper.ToRadians(4); at.RecoilSpreadRecovery = MathHelper.ToRadians(0.2f); at.MagazineCapacity = 40; at.ReloadTime = 120; at.Range = 2000;
            at.PlayerWeaponModel = sm.GGRes.m_player_gaussgun; at.Cost = 2;
            at.ProjectileSpawnType = ProjectileManager.ProjectileType.Gauss;
            at.AmmoMaxDigits = new int[2]; Oak.ValueIntoDigitSlots(ref at.AmmoMaxDigits, at.MagazineCapacity);
            at.FireSound = "Gauss_Fire";
            at.IconTile = 4; at.IsBallistic = false; at.GunFlameScale = new Vector3(0, 0, 0);
            at.ProjectileSpawnPosOffset = -40; at.BeamLength = 48;
            Attr[(int)WeaponType.Gaussgun] = at;

            at = new Attributes(); //Rocketlauncher
            at.Name = "Rocket";
            at.FFAmount = WeaponFFAmount.High; at.Damage = 35; at.ProjectilesFired = 1; at.SpreadBaseMin = MathHelper.ToRadians(0); at.SpreadBaseMax = MathHelper.ToRadians(5);
            at.MovementSpeedMultiplier = 1; at.TimeBetweenFire = 75; at.RecoilSpreadPerFire = MathHelper.ToRadians(0);
            at.MaxRecoilSpread = MathHelper.ToRadians(0); at.RecoilSpreadRecovery = MathHelper.ToRadians(0); at.MagazineCapacity = 12; at.ReloadTime = 120; at.Range = 2000;
            at.PlayerWeaponModel = sm.GGRes.m_player_rocketlauncher; at.Cost = 2;
            at.ProjectileSpawnType = ProjectileManager.ProjectileType.Rocket;
            at.AmmoMaxDigits = new int[2]; Oak.ValueIntoDigitSlots(ref at.AmmoMaxDigits, at.MagazineCapacity);
            at.FireSound = "Rocket_Fire";
            at.IconTile = 5; at.IsBallistic = false; at.GunFlameScale = new Vector3(0, 0, 0);
            at.ProjectileSpawnPosOffset = 0; at.BeamLength = 0;
            Attr[(int)WeaponType.Rocketlauncher] = at;

            // Enemy entries have no player model and cost nothing, so they always auto-reload when
            // empty. Their range is 1200 instead of 2000.
            at = new Attributes(); //Enemy #0
            at.FFAmount = WeaponFFAmount.Medium; at.Damage = 10; at.ProjectilesFired = 1; at.SpreadBaseMin = MathHelper.ToRadians(3); at.SpreadBaseMax = MathHelper.ToRadians(6);
            at.MovementSpeedMultiplier = 1; at.TimeBetweenFire = 35; at.RecoilSpreadPerFire = MathHelper.ToRadians(0.1f);
            at.MaxRecoilSpread = MathHelper.ToRadians(5); at.RecoilSpreadRecovery = MathHelper.ToRadians(0.2f); at.MagazineCapacity = 20; at.ReloadTime = 120; at.Range = 1200;
            at.PlayerWeaponModel = null; at.Cost = 0;
            at.ProjectileSpawnType = ProjectileManager.ProjectileType.E01_RedLaser;
            at.AmmoMaxDigits = new int[2]; Oak.ValueIntoDigitSlots(ref at.AmmoMaxDigits, at.MagazineCapacity);
            at.FireSound = "Lasergun_Fire";
            at.IconTile = 0; at.IsBallistic = false; at.GunFlameScale = new Vector3(0, 0, 0);
            at.ProjectileSpawnPosOffset = -16; at.BeamLength = 24;
            Attr[(int)WeaponType.E01_RedLaser] = at;

            at = new Attributes(); //Enemy #1
            // Zero spread and zero recoil make every shot follow the aim direction exactly,
            // whatever the enemy's speed.
            at.FFAmount = WeaponFFAmount.Medium; at.Damage = 16; at.ProjectilesFired = 1; at.SpreadBaseMin = MathHelper.ToRadians(0); at.SpreadBaseMax = MathHelper.ToRadians(0);
            at.MovementSpeedMultiplier = 1; at.TimeBetweenFire = 110; at.RecoilSpreadPerFire = MathHelper.ToRadians(0);
            at.MaxRecoilSpread = MathHelper.ToRadians(0); at.RecoilSpreadRecovery = MathHelper.ToRadians(0); at.MagazineCapacity = 6; at.ReloadTime = 120; at.Range = 1200;
            at.PlayerWeaponModel = null; at.Cost = 0;
            at.ProjectileSpawnType = ProjectileManager.ProjectileType.E02_Rocket;
            at.AmmoMaxDigits = new int[2]; Oak.ValueIntoDigitSlots(ref at.AmmoMaxDigits, at.MagazineCapacity);
            at.FireSound = "Rocket_Fire";
            at.IconTile = 0; at.IsBallistic = false; at.GunFlameScale = new Vector3(0, 0, 0);
            at.ProjectileSpawnPosOffset = 0; at.BeamLength = 0;
            Attr[(int)WeaponType.E02_Rocket] = at;

            at = new Attributes(); //Enemy #2
            at.FFAmount = WeaponFFAmount.Medium; at.Damage = 15; at.ProjectilesFired = 1; at.SpreadBaseMin = MathHelper.ToRadians(1); at.SpreadBaseMax = MathHelper.ToRadians(3);
            at.MovementSpeedMultiplier = 1; at.TimeBetweenFire = 40; at.RecoilSpreadPerFire = MathHelper.ToRadians(0.2f);
            at.MaxRecoilSpread = MathHelper.ToRadians(6); at.RecoilSpreadRecovery = MathHelper.ToRadians(0.4f); at.MagazineCapacity = 8; at.ReloadTime = 120; at.Range = 1200;
            at.PlayerWeaponModel = null; at.Cost = 0;
            at.ProjectileSpawnType = ProjectileManager.ProjectileType.E03_YellowArchLaser;
            at.AmmoMaxDigits = new int[2]; Oak.ValueIntoDigitSlots(ref at.AmmoMaxDigits, at.MagazineCapacity);
            at.FireSound = "Lasergun_Fire";
            at.IconTile = 0; at.IsBallistic = false; at.GunFlameScale = new Vector3(0, 0, 0);
            at.ProjectileSpawnPosOffset = -10; at.BeamLength = 16;
            Attr[(int)WeaponType.E03_YellowArchLaser] = at;

            at = new Attributes(); //Enemy #3
            at.FFAmount = WeaponFFAmount.Medium; at.Damage = 15; at.ProjectilesFired = 1; at.SpreadBaseMin = MathHelper.ToRadians(0); at.SpreadBaseMax = MathHelper.ToRadians(0);
            at.MovementSpeedMultiplier = 1; at.TimeBetweenFire = 90; at.RecoilSpreadPerFire = MathHelper.ToRadians(0);
            at.MaxRecoilSpread = MathHelper.ToRadians(0); at.RecoilSpreadRecovery = MathHelper.ToRadians(0); at.MagazineCapacity = 5; at.ReloadTime = 120; at.Range = 1200;
            at.PlayerWeaponModel = null; at.Cost = 0;
            at.ProjectileSpawnType = ProjectileManager.ProjectileType.E04_SniperGauss;
            at.AmmoMaxDigits = new int[2]; Oak.ValueIntoDigitSlots(ref at.AmmoMaxDigits, at.MagazineCapacity);
            at.FireSound = "Gauss_Fire";
            at.IconTile = 0; at.IsBallistic = false; at.GunFlameScale = new Vector3(0, 0, 0);
            at.ProjectileSpawnPosOffset = -50; at.BeamLength = 60;
            Attr[(int)WeaponType.E04_SniperGauss] = at;

            at = new Attributes(); //Enemy #4
            at.Name = "";
            at.FFAmount = WeaponFFAmount.Medium; at.Damage = 12; at.ProjectilesFired = 1; at.SpreadBaseMin = MathHelper.ToRadians(1); at.SpreadBaseMax = MathHelper.ToRadians(3);
            at.MovementSpeedMultiplier = 1; at.TimeBetweenFire = 35; at.RecoilSpreadPerFire = MathHelper.ToRadians(0.2f);
            at.MaxRecoilSpread = MathHelper.ToRadians(4); at.RecoilSpreadRecovery = MathHelper.ToRadians(0.2f); at.MagazineCapacity = 15; at.ReloadTime = 120; at.Range = 1200;
            at.PlayerWeaponModel = null; at.Cost = 0;
            at.ProjectileSpawnType = ProjectileManager.ProjectileType.E05_Gauss;
            at.AmmoMaxDigits = new int[2]; Oak.ValueIntoDigitSlots(ref at.AmmoMaxDigits, at.MagazineCapacity);
            at.FireSound = "Gauss_Fire";
            at.IconTile = 0; at.IsBallistic = false; at.GunFlameScale = new Vector3(0, 0, 0);
            at.ProjectileSpawnPosOffset = -40; at.BeamLength = 48;
            Attr[(int)WeaponType.E05_Gauss] = at;

            at = new Attributes(); //Enemy #9
            at.FFAmount = WeaponFFAmount.Medium; at.Damage = 15; at.ProjectilesFired = 1; at.SpreadBaseMin = MathHelper.ToRadians(2); at.SpreadBaseMax = MathHelper.ToRadians(2);
            at.MovementSpeedMultiplier = 1; at.TimeBetweenFire = 90; at.RecoilSpreadPerFire = MathHelper.ToRadians(0);
            at.MaxRecoilSpread = MathHelper.ToRadians(0); at.RecoilSpreadRecovery = MathHelper.ToRadians(0); at.MagazineCapacity = 10; at.ReloadTime = 120; at.Range = 1200;
            at.PlayerWeaponModel = null; at.Cost = 0;
            at.ProjectileSpawnType = ProjectileManager.ProjectileType.E09_BigYellowBlaster;
            at.AmmoMaxDigits = new int[2]; Oak.ValueIntoDigitSlots(ref at.AmmoMaxDigits, at.MagazineCapacity);
            at.FireSound = "Blaster_Fire";
            at.IconTile = 0; at.IsBallistic = false; at.GunFlameScale = new Vector3(0, 0, 0);
            at.ProjectileSpawnPosOffset = -24; at.BeamLength = 32;
            Attr[(int)WeaponType.E09_BigYellowBlaster] = at;

            at = new Attributes(); //Enemy #10
            at.Name = "";
            at.FFAmount = WeaponFFAmount.High; at.Damage = 25; at.ProjectilesFired = 1; at.SpreadBaseMin = MathHelper.ToRadians(0); at.SpreadBaseMax = MathHelper.ToRadians(5);
            at.MovementSpeedMultiplier = 1; at.TimeBetweenFire = 60; at.RecoilSpreadPerFire = MathHelper.ToRadians(0);
            at.MaxRecoilSpread = MathHelper.ToRadians(0); at.RecoilSpreadRecovery = MathHelper.ToRadians(0); at.MagazineCapacity = 6; at.ReloadTime = 120; at.Range = 1200;
            at.PlayerWeaponModel = null; at.Cost = 0;
            at.ProjectileSpawnType = ProjectileManager.ProjectileType.E10_Rocket;
            at.AmmoMaxDigits = new int[2]; Oak.ValueIntoDigitSlots(ref at.AmmoMaxDigits, at.MagazineCapacity);
            at.FireSound = "Rocket_Fire";
            at.IconTile = 0; at.IsBallistic = false; at.GunFlameScale = new Vector3(0, 0, 0);
            at.ProjectileSpawnPosOffset = 0; at.BeamLength = 0;
            Attr[(int)WeaponType.E10_Rocket] = at;

            at = new Attributes(); //Enemy #11
            at.Name = "";
            at.FFAmount = WeaponFFAmount.Medium; at.Damage = 10; at.ProjectilesFired = 1; at.SpreadBaseMin = MathHelper.ToRadians(2); at.SpreadBaseMax = MathHelper.ToRadians(3);
            at.MovementSpeedMultiplier = 1; at.TimeBetweenFire = 8; at.RecoilSpreadPerFire = MathHelper.ToRadians(0.4f);
            // The fastest enemy fire rate (8 calls apart) with only four rounds and the shorter
            // SWITCHTIME reload, so it fires in short, frequent bursts.
            at.MaxRecoilSpread = MathHelper.ToRadians(4); at.RecoilSpreadRecovery = MathHelper.ToRadians(0.8f); at.MagazineCapacity = 4; at.ReloadTime = SWITCHTIME; at.Range = 1200;
            at.PlayerWeaponModel = null; at.Cost = 0;
            at.ProjectileSpawnType = ProjectileManager.ProjectileType.E11_4Gauss;
            at.AmmoMaxDigits = new int[2]; Oak.ValueIntoDigitSlots(ref at.AmmoMaxDigits, at.MagazineCapacity);
            at.FireSound = "Gauss_Fire";
            at.IconTile = 0; at.IsBallistic = false; at.GunFlameScale = new Vector3(0, 0, 0);
            at.ProjectileSpawnPosOffset = -18; at.BeamLength = 24;
            Attr[(int)WeaponType.E11_4Gauss] = at;

            at = new Attributes(); //Enemy #12
            // Three projectiles per shot share one 8° spread, so each picks its own deviation
            // within ±8° and the three fan out from a single round.
            at.FFAmount = WeaponFFAmount.Medium; at.Damage = 8; at.ProjectilesFired = 3; at.SpreadBaseMin = MathHelper.ToRadians(8); at.SpreadBaseMax = MathHelper.ToRadians(8);
            at.MovementSpeedMultiplier = 1; at.TimeBetweenFire = 45; at.RecoilSpreadPerFire = MathHelper.ToRadians(0);
            at.MaxRecoilSpread = MathHelper.ToRadians(0); at.RecoilSpreadRecovery = MathHelper.ToRadians(0); at.MagazineCapacity = 10; at.ReloadTime = 120; at.Range = 1200;
            at.PlayerWeaponModel = null; at.Cost = 0;
            at.ProjectileSpawnType = ProjectileManager.ProjectileType.E12_RedBlaster;
            at.AmmoMaxDigits = new int[2]; Oak.ValueIntoDigitSlots(ref at.AmmoMaxDigits, at.MagazineCapacity);
            at.FireSound = "Blaster_Fire";
            at.IconTile = 0; at.IsBallistic = false; at.GunFlameScale = new Vector3(0, 0, 0);
            at.ProjectileSpawnPosOffset = -12; at.BeamLength = 16;
            Attr[(int)WeaponType.E12_RedBlaster] = at;
        }
    }
}
