/*
 * Drives one computer-controlled enemy, from setup through targeting, pathing between level areas,
 * damage and death. InitNewEnemy gives the enemy its per-type stats and a free spot in its start
 * area. DoAI and DoCloseCombatAI then write a target point into GoalPosArea, and UpdateMovementDir
 * turns that point into a MoveVector capped at the enemy's speed. Travel between areas runs
 * through ExitPath, a stack of exits filled by AStar, ConstructPath or GoToAdjacentArea and popped
 * one at a time by GoalIsNextExit. UnknownTimer counts updates since the target was last seen, and
 * its value selects the behaviour phase in both AI methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using PhysCoop.Ookii.Collections.Generic;

namespace PhysCoop
{
  public class Enemy : Character
  {
    /// <summary>
    /// Each value is used as a weight on an area's TemporaryDanger, multiplied by 0.1, in AStar
    /// costs and in DoAI's chance of leaving an area. A higher value makes the enemy avoid danger
    /// more, and Careless (0) ignores danger entirely.
    /// </summary>
    public enum Braveness
    {
      Low = 10,
      Medium = 8,
      High = 5,
      Careless = 0,
    }
    /// <summary>
    /// UnknownTimer values above 90000 mean the enemy is idle with no target. SetNoTarget sets the
    /// timer just past this value, and DoAI winds it back to 90000 after each idle check, so the
    /// check repeats every 300 or so updates.
    /// </summary>
    const int WaitAction = 90300;
    /// <summary>
    /// This is the number of consecutive updates the enemy may spend more than 0.5 units from
    /// GoalPosArea before it counts as stuck.
    /// </summary>
    private const int ReachGoalPosTIMEOUT = 180;
    
    public int ReactionTimer;
    public int TargetIndex;
    /// <summary>
    /// The top of the stack is the next exit to take, because ConstructPath pushes exits from the
    /// goal back toward the start.
    /// </summary>
    public Stack<LevelFileData.Exit> ExitPath = new Stack<LevelFileData.Exit>(20);
    public LevelFileData.Area LastKnownTargetArea;
    public LevelFileData.Area AreaToGoTo;
    public Braveness Morale;
    public Vector2 GoalPosArea;
    public int UnknownTimer;
    public int ReachGoalPosTimer;
    public bool IsActive;
    
    public bool IsAvoidingStuck = false;
    public bool IsCloseCombat;
    bool CanSeeTarget = false;
    public Vector2 NextExitChoosenPosition;
    public LevelFileData.Exit nextExit;

    public EnemyType MyEnemyType;

    /// <summary>
    /// Resets every per-life field so the same object can be set up again. The weapon and
    /// mounted-weapon slot are created only if they are absent, and otherwise are retyped. A type
    /// missing from the switch keeps whatever stats were set before.
    /// </summary>
    public void InitNewEnemy(EnemyType type, ScreenManager sm, GameplayScreen scr, LevelFileData.Area startArea)
    {
      screenManager = sm;
      screen = scr;
      MyEnemyType = type;
      ReactionTimer = 0;
      IsAvoidingStuck = false;
      ReachGoalPosTimer = 0;
      ExitPath.Clear();
      nextExit = null;
      CanSeeTarget = false;
      if (SelectedWeapon == null) SelectedWeapon = new Weapon(this, Weapon.WeaponType.E01_RedLaser);
      if (MountedWeapons.Count == 0) MountedWeapons.Add(new MountedWeaponPosition(Vector3.Zero, -1, Vector3.Zero, Vector3.Zero));

      AntiOuterForce = 0.3f;

      MyModel = screenManager.GGRes.enemyModels[(int)type];
      switch (type)
      {
        case EnemyType.Enemy07:
          MaxAimSpeed = 0.2f;
          SelectedWeapon.ChangeType(this, Weapon.WeaponType.E01_RedLaser);
          MaxHealth = 30;
          MyValue = CharacterValue.Low;
          MaxMovementSpeed = 5.3f;
          HalfWidth = 28;
          IsCloseCombat = true;
          MountedWeapons[0].SpawnPosition = new Vector3(0, 40, 0);
          break;

        case EnemyType.Enemy01:
          MaxAimSpeed = 0.2f;
          SelectedWeapon.ChangeType(this, Weapon.WeaponType.E01_RedLaser);
          MaxHealth = 40;
          MyValue = CharacterValue.Low;
          MaxMovementSpeed = 4.2f;
          HalfWidth = 30;
          IsCloseCombat = false;
          MountedWeapons[0].SpawnPosition = new Vector3(0, 82, 29);
          break;

        case EnemyType.Enemy02:
          MaxAimSpeed = 0.17f;
          SelectedWeapon.ChangeType(this, Weapon.WeaponType.E02_Rocket);
          MaxHealth = 40;
          MyValue = CharacterValue.Low;
          MaxMovementSpeed = 3.0f;
          HalfWidth = 30;
          IsCloseCombat = false;
          MountedWeapons[0].SpawnPosition = new Vector3(0, 76, 23);
          break;

        case EnemyType.Enemy08:
          MaxAimSpeed = 0.2f;
          SelectedWeapon.ChangeType(this, Weapon.WeaponType.E01_RedLaser);
          MaxHealth = 40;
          MyValue = CharacterValue.Medium;
          MaxMovementSpeed = 5.5f;
          HalfWidth = 28;
          IsCloseCombat = true;
          MountedWeapons[0].SpawnPosition = new Vector3(0, 28, 33);
          break;

        case EnemyType.Enemy03:
          MaxAimSpeed = 0.2f;
          SelectedWeapon.ChangeType(this, Weapon.WeaponType.E03_YellowArchLaser);
          MaxHealth = 60;
          MyValue = CharacterValue.Medium;
          MaxMovementSpeed = 3.4f;
          HalfWidth = 30;
          IsCloseCombat = false;
          MountedWeapons[0].SpawnPosition = new Vector3(0, 57, 30);
          break;

        case EnemyType.Enemy09:
          MaxAimSpeed = 0.1f;
          SelectedWeapon.ChangeType(this, Weapon.WeaponType.E09_BigYellowBlaster);
          MaxHealth = 70;
          MyValue = CharacterValue.Medium;
          MaxMovementSpeed = 2.8f;
          HalfWidth = 30;
          IsCloseCombat = false;
          MountedWeapons[0].SpawnPosition = new Vector3(0, 37, 25);
          break;

        case EnemyType.Enemy11:
          MaxAimSpeed = 0.12f;
          SelectedWeapon.ChangeType(this, Weapon.WeaponType.E11_4Gauss);
          MaxHealth = 90;
          MyValue = CharacterValue.Medium;
          MaxMovementSpeed = 3.2f;
          HalfWidth = 30;
          IsCloseCombat = false;
          MountedWeapons[0].SpawnPosition = new Vector3(0, 50, 32);
          break;

        case EnemyType.Enemy05:
          MaxAimSpeed = 0.17f;
          SelectedWeapon.ChangeType(this, Weapon.WeaponType.E05_Gauss);
          MaxHealth = 60;
          MyValue = CharacterValue.Medium;
          MaxMovementSpeed = 3.3f;
          HalfWidth = 28;
          IsCloseCombat = false;
          MountedWeapons[0].SpawnPosition = new Vector3(0, 30, 28);
          break;

        case EnemyType.Enemy06:
          MaxAimSpeed = 0.20f;
          SelectedWeapon.ChangeType(this, Weapon.WeaponType.E01_RedLaser);
          MaxHealth = 45;
          MyValue = CharacterValue.High;
          MaxMovementSpeed = 5.0f;
          HalfWidth = 23;
          IsCloseCombat = true;
          MountedWeapons[0].SpawnPosition = new Vector3(0, 60, 0);
          break;

        case EnemyType.Enemy12:
          MaxAimSpeed = 0.17f;
          SelectedWeapon.ChangeType(this, Weapon.WeaponType.E12_RedBlaster);
          MaxHealth = 70;
          MyValue = CharacterValue.High;
          MaxMovementSpeed = 4.6f;
          HalfWidth = 28;
          IsCloseCombat = false;
          MountedWeapons[0].SpawnPosition = new Vector3(0, 50, 25);
          break;

        case EnemyType.Enemy10:
          MaxAimSpeed = 0.1f;
          SelectedWeapon.ChangeType(this, Weapon.WeaponType.E10_Rocket);
          MaxHealth = 100;
          MyValue = CharacterValue.High;
          MaxMovementSpeed = 3.8f;
          HalfWidth = 30;
          IsCloseCombat = false;
          MountedWeapons[0].SpawnPosition = new Vector3(0, 44, 26);
          break;

        case EnemyType.Enemy04:
          MaxAimSpeed = 0.14f;
          SelectedWeapon.ChangeType(this, Weapon.WeaponType.E04_SniperGauss);
          MaxHealth = 70;
          MyValue = CharacterValue.High;
          MaxMovementSpeed = 3.0f;
          HalfWidth = 28;
          IsCloseCombat = false;
          MountedWeapons[0].SpawnPosition = new Vector3(0, 39, 39);
          break;
      }

      Health = MaxHealth;
      // Set once the type has decided IsCloseCombat, which makes the morale Careless.
      SetMorale(Braveness.Medium);

      // If no free space is found, the enemy is removed and setup stops here, so its position,
      // area and target state are not reset.
      GameplayScreen.FreePlaceResult rslt = screen.FindFreeSpace(startArea, HalfWidth, true, false);
      if (rslt.Area == null)
      {
        screen.ai.RemoveEnemy(this);
        return;
      }
      Position = rslt.Position;
      UpdateAABB();
      InArea = rslt.Area;
      // Set once the area is known, since it makes the start area the area to go to.
      SetNoTarget();
      GoalPosArea = Oak.V3toV2(Position);
      NextExitChoosenPosition = GoalPosArea;
      // Gives the enemy a random starting heading in whole degrees from 0 to 359.
      AimGoalDir = Vector2.Normalize(Oak.AngleToV2(MathHelper.ToRadians(screen.rnd.Next(360))));

      MoveVector = Vector2.Zero;
      OuterForce = Vector2.Zero;
    }

    /// <summary>
    /// Steps toward GoalPosArea at no more than MaxMovementSpeed, so the last step lands exactly on
    /// the goal. For example, at a distance of 3 with a speed of 5, the step is 3.
    /// ReachGoalPosTimer grows only while the enemy is more than 0.5 units away.
    /// </summary>
    public override void UpdateMovementDir(InputState input)
    {
      Vector2 dir = GoalPosArea - Oak.V3toV2(Position);
      if (dir != Vector2.Zero) dir.Normalize();
      float dist = Vector2.Distance(Oak.V3toV2(Position), GoalPosArea);
      MoveVector = dir * Math.Min(dist, MaxMovementSpeed);
      if (dist > 0.5f)
      {
        ReachGoalPosTimer++;
      }
      else
      {
        ReachGoalPosTimer = 0;
        // Reaching the goal ends stuck-avoidance, which lets LOSToTarget report sight again.
        IsAvoidingStuck = false;
      }
    }

    /// <summary>
    /// While the target is unseen, ReactionTimer is re-rolled every update to between base and
    /// 2*base-1. It therefore counts down to 0 only through uninterrupted sight. For example, with
    /// a base of 20, the enemy holds fire for 20 to 39 updates after first seeing the target.
    /// </summary>
    public override void UpdateLogic()
    {
      if (ReactionTimer > 0) ReactionTimer--;
      if (CanSeeTarget) UnknownTimer = 0;
      else
      {
        ReactionTimer = screen.DifficultyReactionTimeBase + screen.rnd.Next(screen.DifficultyReactionTimeBase);
        UnknownTimer++;
      }
    }

    /// <summary>
    /// If a target is set but that player has left the game, the previous aim direction is kept.
    /// Without a target, the enemy faces endpoint A of its next exit.
    /// </summary>
    public override void UpdateAimGoalDir(InputState input)
    {
      if (TargetIndex >= 0)
      {
        if (screenManager.PlayerIsInGame[TargetIndex])
        {
          if (UnknownTimer < 30)
            AimGoalDir = Oak.V3toV2(screen.playerList[TargetIndex].Position) - Oak.V3toV2(Position);
          else
            AimGoalDir = LastKnownTargetArea.AABB.Center - Oak.V3toV2(Position);
        }
      }
      else
        if (ExitPath.Count > 0)
        {
          AimGoalDir = ExitPath.Peek().A - Oak.V3toV2(Position);
        }
      AimGoalDir.Normalize();
    }

    public override void Damaged(Character shooter, int damage, ParticleEffectManager.EnemyDeathEffect deathEffect)
    {
      // Only a Player can hurt an enemy, because the shooter's index is needed for retargeting and
      // scoring.
      if (!(shooter is Player)) return;
      Player player = shooter as Player;

      Health -= damage;
      DamageBlink = true;

      // Damage raises the area's danger, which frightened enemies weigh in AStar and when deciding
      // whether to leave the area.
      InArea.IncreaseDanger(damage * 2000);
      
      // An enemy hit with no target reacts at twice the base delay. An enemy hit by its current
      // target re-rolls a normal delay instead.
      if (TargetIndex == -1)
      {
        SetTarget(player.index, true);
        ReactionTimer = screen.DifficultyReactionTimeBase * 2;
      }
      else if (TargetIndex == player.index)
      {
        SetTarget(player.index, true);
        ReactionTimer = screen.DifficultyReactionTimeBase + screen.rnd.Next(screen.DifficultyReactionTimeBase);
      }
      else if (AreaToGoTo == InArea && !IsCloseCombat)
      {
        if (player.index != TargetIndex && UnknownTimer > 30) SetTarget(TargetIndex, true);        
        if (screen.rnd.NextDouble() < 0.6) FindNewRandomLocationInsideArea();
      }
      
      if (Health <= 0)
      {
        // For example, a Medium-value enemy is worth (int)Medium multiplied by the player's
        // multiplier and the difficulty multiplier.
        int points = (int)MyValue * player.ScoreMultiplier * screen.DifficultyScoreMultiplier;
        player.IncDecScore(points);
        player.EnemyDestroyed();
        player.IncStarScore();
        InArea.IncreaseDanger(MaxHealth * 1000);
        switch (deathEffect)
        {
          case ParticleEffectManager.EnemyDeathEffect.Explode:
            screen.particleEffectManager.CreateEnemyExplosion(new Vector3(Position.X, 64, Position.Z), player.index, points, HalfWidth);
            screen.soundBank.PlayCue("Explode");
            break;
          case ParticleEffectManager.EnemyDeathEffect.ParticleExplode:
            screen.particleEffectManager.CreateEnemyParticleExplosion(new Vector3(Position.X, 64, Position.Z), player.index, points, HalfWidth);
            screen.soundBank.PlayCue("ParticleExplode");
            break;
        }
        switch (MyEnemyType)
        {
          case EnemyType.Enemy06:
            // Fires 9 red lasers spaced 40 degrees apart, each angle i/9 of a full turn plus a
            // tiny offset.
            int numOfProjectiles = 9;
            for (int i = 0; i < numOfProjectiles; i++)
              screen.ProjectilesManager.SpawnProjectile(this, ProjectileManager.ProjectileType.E01_RedLaser, Weapon.Attr[(int)Weapon.WeaponType.E01_RedLaser].Damage, Position + MountedWeapons[0].SpawnPosition, Oak.AngleToV2((float)i / (float)numOfProjectiles * MathHelper.TwoPi + 0.001f), Weapon.Attr[(int)Weapon.WeaponType.E01_RedLaser].Range);
            break;
        }

        if (screen.rnd.NextDouble() < 0.3)
          screen.pickupManager.CreatePickup(Position);
        screen.ai.RemoveEnemy(this);
      }
    }

    /// <summary>
    /// The damage falls to 10 if MyValue is none of the three listed values. The enemy destroys
    /// itself after hitting the player, and the explosion awards 0 points.
    /// </summary>
    public void CloseCombatDeathAttack(int playerIndex)
    {
      int dmg = 10;
      switch (MyValue)
      {
        case CharacterValue.Low:
          dmg = 30;
          break;
        case CharacterValue.Medium:
          dmg = 40;
          break;
        case CharacterValue.High:
          dmg = 50;
          break;
      }
      screen.playerList[playerIndex].Damaged(this, dmg, ParticleEffectManager.EnemyDeathEffect.Explode);
      screen.particleEffectManager.CreateEnemyParticleExplosion(new Vector3(Position.X, 64, Position.Z), playerIndex, 0, HalfWidth);
      screen.ai.RemoveEnemy(this);
      screen.soundBank.PlayCue("ParticleExplode");
      screen.particleEffectManager.DeathAttackEffect(new Vector3(Position.X, 64, Position.Z), new Vector3(screen.playerList[playerIndex].Position.X, 64, screen.playerList[playerIndex].Position.Z));
    }

    /// <summary>
    /// Once the target has been lost past a threshold, which is 120 updates for close combat and 30
    /// otherwise, each call checks one random player index from 0 to 3. Idle enemies, whose timer
    /// is above 90000, also scan this way. After spotting a player, a ranged enemy plans a route to
    /// any area within three quarters of its current distance to that player.
    /// </summary>
    public void UpdateCanSeeTarget()
    {
      if (!(TargetIndex == -1))
      {
        CanSeeTarget = LOSToTarget(TargetIndex);
      }
      if (UnknownTimer > (IsCloseCombat ? 120 : 30))
      {
        int playerIndex = screen.rnd.Next(4);
        if (screenManager.PlayerIsInGame[playerIndex])
          if (LOSToTarget(playerIndex))
          {
            SetTarget(playerIndex, true);
            SetMorale(Braveness.Medium);
            if (IsCloseCombat)
              AStar(0);
            else
              AStar(0.75f * Vector2.Distance(Oak.V3toV2(Position), Oak.V3toV2(screen.playerList[TargetIndex].Position)));
          }
      }
    }

    /// <summary>
    /// While the target is visible, SetTarget is called every update to keep LastKnownTargetArea
    /// current. The enemy fires only when its reaction delay has expired, the target is within
    /// weapon range, and the aim is within 10 degrees of the goal direction.
    /// </summary>
    public void DoAI()
    {
      if (CanSeeTarget)
      {
        SetTarget(TargetIndex, false);
        if (ReactionTimer == 0)
        {
          if (Vector2.Distance(Oak.V3toV2(Position),
            Oak.V3toV2(screen.playerList[TargetIndex].Position)) < Weapon.Attr[(int)SelectedWeapon.WpnType].Range)
          {
            if (Oak.NearlyEqual(Oak.V2ToAngle(AimDir), Oak.V2ToAngle(AimGoalDir), MathHelper.ToRadians(10)))
              SelectedWeapon.Fire();
          }
        }
        if (screen.rnd.NextDouble() < 0.015) FindNewRandomLocationInsideArea();
      }
      else
      {
        // Unseen phases by UnknownTimer: up to 30 the enemy holds still, 31 to 240 it wanders in
        // the area, 241 to 960 it searches toward the last known area, and above 960 it gives up.
        // Giving up moves the timer into the idle band above 90000.
        if (UnknownTimer > 90000)
        {
          if (screen.rnd.NextDouble() < 0.005) AimGoalDir = Vector2.Normalize(Oak.AngleToV2(MathHelper.ToRadians((float)screen.rnd.Next(360))));
          if (UnknownTimer > WaitAction)
          {
            if (screen.rnd.NextDouble() < 0.04) FindNewRandomLocationInsideArea();
            UnknownTimer = 90000;
          }
        }
        else if (UnknownTimer > 240 * 4)
        {
          SetMorale(Braveness.Medium);
          SetNoTarget();
        }
        else if (UnknownTimer > 240)
        {
          // On the first search update the enemy may lose courage. After that, morale can only
          // rise one step at a time, up to Careless.
          if (UnknownTimer == 241 && screen.rnd.NextDouble() < 0.4) SetMorale(Braveness.Low);

          switch (Morale)
          {
            case Braveness.Low:
              if (screen.rnd.NextDouble() < 0.025) SetMorale(Braveness.Medium);
              break;

            case Braveness.Medium:
              if (screen.rnd.NextDouble() < 0.015) SetMorale(Braveness.High);
              break;

            case Braveness.High:
              if (screen.rnd.NextDouble() < 0.01) SetMorale(Braveness.Careless);
              break;
          }

          // Within this class a timer below 90000 comes only from SetTarget, so
          // LastKnownTargetArea is set here. The search range is a random fraction of three
          // quarters of the distance to that area.
          if (ExitPath.Count == 0 && screen.rnd.NextDouble() < 0.01)
          {
            if (screen.rnd.NextDouble() < 0.7) SetMorale(Braveness.Medium);
            else SetMorale(Braveness.Low);
            AStar((float)screen.rnd.NextDouble() * 0.75f * Vector2.Distance(Oak.V3toV2(Position), LastKnownTargetArea.AABB.Center));
          }
          else
            GoalPosArea = NextExitChoosenPosition;
        }
        else if (UnknownTimer > 30)
        {
          if (screen.rnd.NextDouble() < 0.1)
            FindNewRandomLocationInsideArea();
        }
      }
      // The chance of leaving the area grows with morale weight and danger out of 600000. For
      // example, at Low (10) and a danger of 60000, the threshold is 60000, a 10% chance per
      // update.
      if (InArea == AreaToGoTo)
      {
        if (screen.rnd.NextDouble() < 0.002)
        {
          GoToAdjacentArea();
        }
        else if (screen.rnd.Next(600000) < (int)Morale * 0.1f * InArea.TemporaryDanger)
        {
          GoToAdjacentArea();
        }
      }
      else
      {
        // Crossing an exit is detected when the enemy reaches the chosen point on it. At that
        // moment the enemy's area switches to the exit's destination and the next exit is popped.
        if (nextExit == null) GoalIsNextExit();
        else if (Oak.NearlyEqual(Oak.V3toV2(Position), NextExitChoosenPosition, 0.1f))
        {
          IsAvoidingStuck = false;
          ReachGoalPosTimer = 0;
          InArea = nextExit.ToArea;
          nextExit = null;
          GoalIsNextExit();
          if (AreaToGoTo == InArea) FindNewRandomLocationInsideArea();
        }
      }
      if (ReachGoalPosTimer > ReachGoalPosTIMEOUT) DoHandleReachTimeout();
    }

    /// <summary>
    /// The close-combat variant never waits to aim or fire. It heads for the target's area, runs
    /// straight at the player once they share an area, and explodes on contact.
    /// </summary>
    public void DoCloseCombatAI()
    {
      if (CanSeeTarget)
      {
        SetTarget(TargetIndex, false);
        // AStar(0) treats only LastKnownTargetArea as a goal, because IsOkGoal rejects every area
        // for close-combat enemies.
        if (AreaToGoTo != LastKnownTargetArea)
          AStar(0);
      }
      else
      {
        if (UnknownTimer > 90000)
        {
          if (screen.rnd.NextDouble() < 0.005) AimGoalDir = Vector2.Normalize(
            Oak.AngleToV2(MathHelper.ToRadians((float)screen.rnd.Next(360))));

          if (UnknownTimer > WaitAction)
          {
            if (screen.rnd.NextDouble() < 0.04) FindNewRandomLocationInsideArea();
            UnknownTimer = 90000;
          }
        }
        else if (UnknownTimer > 240 * 4)
        {
          SetNoTarget();
        }
      }
      if (InArea == AreaToGoTo)
      {
        if (TargetIndex >= 0)
          if (screen.playerList[TargetIndex].InArea == InArea)
          {
            GoalPosArea = Oak.V3toV2(screen.playerList[TargetIndex].Position);
            ExitPath.Clear();
          }
      }
      else
      {
        if (nextExit == null)
        {
          GoalIsNextExit();
        }
        else
        {
          GoalPosArea = NextExitChoosenPosition;
          if (Oak.NearlyEqual(Oak.V3toV2(Position), NextExitChoosenPosition, 0.1f))
          {
            ReachGoalPosTimer = 0;
            IsAvoidingStuck = false;
            InArea = nextExit.ToArea;
            nextExit = null;
            GoalIsNextExit();
          }
        }
      }
      //player colision check
      AABB2D attackBox = new AABB2D(Oak.V3toV2(Position) - new Vector2(HalfWidth + 6, HalfWidth + 6), Oak.V3toV2(Position) + new Vector2(HalfWidth + 6, HalfWidth + 6));
      // The attack box is the enemy's own half-width plus 6 units on each side, so contact with
      // any in-game player triggers the suicide attack.
      for (int i = 0; i < GameLimits.MaxPlayers; i++)
      {
        if (!screenManager.PlayerIsInGame[i]) continue;
        if (Oak.IntersectAABB2DvsAABB2D(ref attackBox, ref screen.playerList[i].AABB))
          CloseCombatDeathAttack(i);
      }
      if (ReachGoalPosTimer > ReachGoalPosTIMEOUT) DoHandleReachTimeout();
    }

    /// <summary>
    /// Heads for a neighbouring area and sets IsAvoidingStuck, which blinds the enemy until it
    /// reaches its next goal point.
    /// </summary>
    private void DoHandleReachTimeout()
    {
      GoToAdjacentArea();
      IsAvoidingStuck = true;
      ReachGoalPosTimer = 0;
    }

    /// <summary>
    /// Replaces any planned route with a single random exit. Clearing nextExit lets the next AI
    /// update pop that exit. An area with no exits leaves the route unchanged.
    /// </summary>
    private void GoToAdjacentArea()
    {
      if (InArea.MyExits.Count > 0)
      {
        ExitPath.Clear();
        int exitIndex = screen.rnd.Next(InArea.MyExits.Count);
        AreaToGoTo = InArea.MyExits[exitIndex].ToArea;
        ExitPath.Push(InArea.MyExits[exitIndex]);
        nextExit = null;
      }
    }

    /// <summary>
    /// Picks a random point along the exit's segment from A to B. For example, with A=(0,0),
    /// B=(100,0) and a factor of 0.25, the point is (25,0). With an empty stack, nextExit stays as
    /// it was.
    /// </summary>
    private void GoalIsNextExit()
    {
      if (ExitPath.Count > 0)
      {
        nextExit = ExitPath.Pop();
        NextExitChoosenPosition = nextExit.A + (float)screen.rnd.NextDouble() * (nextExit.B - nextExit.A);
        GoalPosArea = NextExitChoosenPosition;
      }
    }

    /// <summary>
    /// Random.Next returns values from 0 up to but not including its argument, so the point never
    /// lies on the Max edges. The area's Max must not be below its Min, or Random.Next throws.
    /// </summary>
    private void FindNewRandomLocationInsideArea()
    {
      GoalPosArea = InArea.AABB.Min;
      GoalPosArea.X += screen.rnd.Next((int)(InArea.AABB.Max.X - InArea.AABB.Min.X));
      GoalPosArea.Y += screen.rnd.Next((int)(InArea.AABB.Max.Y - InArea.AABB.Min.Y));
    }

    /// <summary>
    /// The cheap checks run first: a missing target, a player out of the game, stuck-avoidance, or
    /// the enemy lying outside the player's AI_LosCutout box. Only then is the ray cast.
    /// </summary>
    bool LOSToTarget(int target)
    {
      if (target == -1 || !screenManager.PlayerIsInGame[target] || IsAvoidingStuck) return false;
      if (!Oak.PositionInsideAABB2D(Oak.V3toV2(Position), screen.playerList[target].AI_LosCutout)) return false;
      return screen.SpecialRayCast(Oak.V3toV2(Position), Oak.V3toV2(screen.playerList[target].Position), null, -1, this);
    }

    /// <summary>
    /// AreaToGoTo becomes the current area, so the enemy stays put. UnknownTimer lands in the idle
    /// band from 90300 to 90427.
    /// </summary>
    private void SetNoTarget()
    {
      TargetIndex = -1;
      LastKnownTargetArea = null;
      AreaToGoTo = InArea;
      UnknownTimer = WaitAction + screen.rnd.Next(128);
      ExitPath.Clear();
    }
    /// <summary>
    /// Besides recording the target, this resets UnknownTimer to 0 and snapshots the player's
    /// current area as the search goal.
    /// </summary>
    public void SetTarget(int index, bool alertNearby)
    {
      if (alertNearby)
        screen.ai.AlertNearbyEnemies(index, Oak.V3toV2(Position));
      UnknownTimer = 0;
      TargetIndex = index;
      LastKnownTargetArea = screen.playerList[index].InArea;
    }

    /// <summary>
    /// Close-combat enemies are always Careless, so danger never affects their paths.
    /// </summary>
    private void SetMorale(Braveness value)
    {
      if (IsCloseCombat) Morale = Braveness.Careless;
      else Morale = value;
    }

    /// <summary>
    /// The open and closed lists are shared through screen.ai, and the cost and Parent fields live
    /// on the areas themselves, so each search overwrites those of the last. The cost of entering
    /// an area is its MoveCost plus its danger weighted by morale. If the open list empties with no
    /// goal found, the enemy wanders within its area and its path is left empty.
    /// </summary>
    private void AStar(float MaxRangeAllowed)
    {
      PriorityQueue<LevelFileData.Area> open = screen.ai.OpenList;
      open.Clear();
      List<LevelFileData.Area> closed = screen.ai.ClosedList;
      closed.Clear();

      LevelFileData.Area goal = LastKnownTargetArea;
      ExitPath.Clear();

      LevelFileData.Area start = InArea;
      start.CostFromStart = 0;
      start.CostToGoal = (int)Vector2.DistanceSquared(start.AABB.Center, goal.AABB.Center);
      start.Parent = null;

      open.Enqueue(start);
      while (open.Count > 0)
      {
        LevelFileData.Area node = open.Dequeue();
        if (node == goal || IsOkGoal(goal, node, MaxRangeAllowed))  //GOAL NODE FOUND
        {
          AreaToGoTo = node;
          if (AreaToGoTo != start) ConstructPath(node, start);
          return;
        }


        foreach (var exit in node.MyExits)
        {
          // For example, at Medium morale (8) an area with a danger of 1000 adds 800 to the cost.
          int newCostFromStart = node.CostFromStart + exit.MoveCost + (int)(exit.ToArea.TemporaryDanger * ((int)Morale * 0.1f));
          // An area already reached at an equal or lower cost is skipped. A cheaper route reopens
          // it from the closed list.
          if ((open.Contains(exit.ToArea) || closed.Contains(exit.ToArea)) &&
            exit.ToArea.CostFromStart <= newCostFromStart)
            continue;

          exit.ToArea.Parent = node;
          exit.ToArea.CostFromStart = newCostFromStart;
          exit.ToArea.CostToGoal = (int)Vector2.DistanceSquared(exit.ToArea.AABB.Center, goal.AABB.Center);
          exit.ToArea.TotalCost = exit.ToArea.CostFromStart + exit.ToArea.CostToGoal;

          if (closed.Contains(exit.ToArea)) closed.Remove(exit.ToArea);
          if (open.Contains(exit.ToArea))
            continue;

          open.Enqueue(exit.ToArea);
        }
        closed.Add(node);
      }
      FindNewRandomLocationInsideArea();
    }

    /// <summary>
    /// Walks the Parent links from the goal back to the start, pushing for each area the parent's
    /// exit that leads to it. The exit leaving the start ends up on top of the stack. The goal must
    /// differ from the start, which the caller checks.
    /// </summary>
    private void ConstructPath(LevelFileData.Area goal, LevelFileData.Area start)
    {
      bool donePath = false;
      LevelFileData.Area currAreaPath = goal;
      do
      {
        foreach (var exit in currAreaPath.Parent.MyExits)
        {
          if (exit.ToArea == currAreaPath)
          {
            ExitPath.Push(exit);
            currAreaPath = currAreaPath.Parent;
            if (currAreaPath == start) donePath = true;
            break;
          }
        }
      } while (!donePath);
    }

    /// <summary>
    /// Any area holding a shooting location onto the goal with a Range below maxRange counts as a
    /// goal. With a maxRange of 0, such a location would need a negative Range to qualify.
    /// </summary>
    bool IsOkGoal(LevelFileData.Area goal, LevelFileData.Area node, float maxRange)
    {
      if (IsCloseCombat) return false;
      foreach (var spot in goal.ShootingLocations)
      {
        if (spot.LocationArea != node) continue;
        if (spot.Range < maxRange) return true;
      }
      return false;
    }

  }
}
