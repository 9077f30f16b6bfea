/*
 * Keeps the live projectiles in a list of structs and carries each from spawn to impact.
 * SpawnProjectile sets speed, scale and death effect by type and reserves a beam, plus a model
 * instance for solid types. Update ray casts each projectile's next step; on a hit or spent range
 * it plays a sound and makes an effect or calls Explode, then frees the beam and model and removes
 * the entry. UpdatePosition moves a projectile, spends its range and refreshes its visuals, and
 * CharacterHit hands its damage to a character. Explode applies falloff damage and push to
 * characters within a radius that pass a ray cast.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework.Content;

namespace PhysCoop
{
	public class ProjectileManager
	{
		/// <summary>
		/// Shared game screen; supplies the particle effect manager, sound bank, random source, ray
		/// casts and character list used throughout.
		/// </summary>
		GameplayScreen screen;

		/// <summary>
		/// Each value selects a branch in SpawnProjectile and in the impact switch in Update;
		/// neither switch has a default branch, so a new value needs a case in each.
		/// </summary>
		public enum ProjectileType
		{
			Laser = 0,
			Gauss,
			Blaster,
			Rocket,
			E01_RedLaser,
			E02_Rocket,
			E03_YellowArchLaser,
			E04_SniperGauss,
			E05_Gauss,
			E09_BigYellowBlaster,
			E10_Rocket,
			E11_4Gauss,
			E12_RedBlaster
		}
		/// <summary>
		/// Value type, so reading an element of projectiles yields a copy; any change must be
		/// written back to the list, as UpdatePosition does.
		/// </summary>
		public struct Projectile
		{
			public bool IsSolid;
			public ProjectileType Type;
			public int Damage;
			/// <summary>
			/// Only X and Z follow the 2D world point in UpdatePosition; Y keeps its spawn value.
			/// </summary>
			public Vector3 Position;
			/// <summary>
			/// Velocity in the XZ plane, with X mapping to X and Y to Z; its length is both the
			/// step the ray cast checks and the range spent per UpdatePosition call.
			/// </summary>
			public Vector2 Velocity;
			/// <summary>
			/// Scale handed to the beam: beam types use a size in X and Y and the weapon's
			/// BeamLength in Z, while solid types use Vector3.One.
			/// </summary>
			public Vector3 LWHScale;
			/// <summary>
			/// Set for every type, solid ones included, so Update can remove the beam without
			/// checking the type.
			/// </summary>
			public int BeamIndex;
			/// <summary>
			/// Meaningful only when IsSolid is true; otherwise it stays zero and is never used.
			/// </summary>
			public int ProjectileModelIndex;
			public Character Shooter;
			/// <summary>
			/// Distance still allowed; UpdatePosition clamps it at zero and Update ends the
			/// projectile once it is zero or less.
			/// </summary>
			public float RangeLeft;
			/// <summary>
			/// Passed to Character.Damaged on a direct hit: Explode for rocket types,
			/// ParticleExplode for beam types.
			/// </summary>
			public ParticleEffectManager.EnemyDeathEffect DeathEffect;
		}
		/// <summary>
		/// Initial capacity 100 only avoids early growth; the list grows past it. Indexes are
		/// positions in this list, so elements after a removed one shift down.
		/// </summary>
		public List<Projectile> projectiles = new List<Projectile>(100);

		public ProjectileManager(GameplayScreen scr)
		{
			screen = scr;
		}
		/// <summary>
		/// Applies the projectile's stored damage and death effect to chr, credited to its Shooter;
		/// the projectile itself is not removed. prjIndex must be a current index.
		/// </summary>
		public void CharacterHit(Character chr, int prjIndex)
		{
			chr.Damaged(projectiles[prjIndex].Shooter, projectiles[prjIndex].Damage,
				projectiles[prjIndex].DeathEffect);
		}
		/// <summary>
		/// Moves the projectile to worldPoint, spends one velocity length of range and refreshes
		/// its model or beam; the local copy is written back at the end, without which every change
		/// here would be lost.
		/// </summary>
		public void UpdatePosition(int prjIndex, Vector2 worldPoint)
		{
			Projectile prj = projectiles[prjIndex];

			// Obviously update the XZ position of the projectile
			prj.Position.X = worldPoint.X;
			prj.Position.Z = worldPoint.Y;

			// Update the active range.
			prj.RangeLeft -= prj.Velocity.Length();
			// The clamp keeps the fade below from going negative and lets Update's zero test end
			// the projectile. Example: RangeLeft 10 with speed 15.5 becomes -5.5, then 0.
			if (prj.RangeLeft < 0) prj.RangeLeft = 0;

			// Update the projectile instance
			if (prj.IsSolid)
			{
				// A solid projectile is a model turned about Y by the velocity's angle and then
				// placed at the new position; rotation comes before translation so the model turns
				// in place.
				screen.particleEffectManager.RocketProjectileModels.UpdateReservedInstance(prj.ProjectileModelIndex,
					Matrix.CreateRotationY(Oak.V2ToAngle(prj.Velocity)) * Matrix.CreateTranslation(prj.Position));
			}
			else
			{
				// Beams fade linearly over their last 128 units of range: RangeLeft 64 gives alpha
				// 0.5, 0 gives fully transparent, and 128 or more stays at 1.
				float alpha = 1;
				if (prj.RangeLeft < 128) alpha = prj.RangeLeft / 128;

				screen.particleEffectManager.AdditiveProjectileBeams.UpdateBeam(prj.BeamIndex,
					prj.Position, Oak.V2ToAngle(prj.Velocity), prj.LWHScale, alpha, 0);
			}

			projectiles[prjIndex] = prj;
		}
		public void Update()
		{
			// Walks backward so RemoveAt(i) only shifts elements already visited; the ray cast
			// also receives i, which is still the element's index during its own check.
			for (int i = (projectiles.Count - 1); i >= 0; i--)
			{
				// The ray cast covers this step, from the current XZ position to position plus
				// velocity; a true result or spent range ends the projectile.
				if (screen.SpecialRayCast(Oak.V3toV2(projectiles[i].Position), Oak.V3toV2(projectiles[i].Position) +
					projectiles[i].Velocity, null, i, null) ||
					projectiles[i].RangeLeft <= 0)
				{
					// Projectile hit the ground.
					switch (projectiles[i].Type)
					{
						case ProjectileType.Laser:
							screen.soundBank.PlayCue("Laser_Hit");
							// Effects are aimed along the reversed velocity, back toward where the
							// projectile came from.
							screen.particleEffectManager.Create_LaserHit(projectiles[i].Position, Oak.V2toV3(-projectiles[i].Velocity));
							break;
						case ProjectileType.Gauss:
							screen.soundBank.PlayCue("Gauss_Hit");
							screen.particleEffectManager.Create_GaussHit(projectiles[i].Position, Oak.V2toV3(-projectiles[i].Velocity));
							break;
						case ProjectileType.Blaster:
							screen.soundBank.PlayCue("Blaster_Hit");
							screen.particleEffectManager.Create_BlasterHit(projectiles[i].Position, Oak.V2toV3(-projectiles[i].Velocity));
							break;
						case ProjectileType.Rocket:
							screen.soundBank.PlayCue("Rocket_Explode");

							// Player rockets use a visual radius of 96 and a damage radius of 128;
							// the enemy rockets below use 64 for both.
							Explode(projectiles[i].Shooter, projectiles[i].Position, 96, 128, projectiles[i].Damage);
							break;
						case ProjectileType.E01_RedLaser:
							screen.soundBank.PlayCue("Laser_Hit");
							screen.particleEffectManager.Create_E01_RedLaserHit(projectiles[i].Position, Oak.V2toV3(-projectiles[i].Velocity));
							break;
						case ProjectileType.E02_Rocket:
							screen.soundBank.PlayCue("Rocket_Explode");

							Explode(projectiles[i].Shooter, projectiles[i].Position, 64, 64, projectiles[i].Damage);
							break;
						case ProjectileType.E03_YellowArchLaser:
							screen.soundBank.PlayCue("Laser_Hit");
							screen.particleEffectManager.Create_E03_YellowArchLaserHit(projectiles[i].Position, Oak.V2toV3(-projectiles[i].Velocity));
							break;
						case ProjectileType.E04_SniperGauss:
							screen.soundBank.PlayCue("Gauss_Hit");
							screen.particleEffectManager.Create_E04_SniperGaussHit(projectiles[i].Position, Oak.V2toV3(-projectiles[i].Velocity));
							break;
						case ProjectileType.E05_Gauss:
							screen.soundBank.PlayCue("Gauss_Hit");
							screen.particleEffectManager.Create_E05_GaussHit(projectiles[i].Position, Oak.V2toV3(-projectiles[i].Velocity));
							break;
						case ProjectileType.E09_BigYellowBlaster:
							screen.soundBank.PlayCue("Blaster_Hit");
							// This effect is placed two velocity steps back from the impact point
							// and also receives the shooter.
							screen.particleEffectManager.Create_E09_BigYellowBlasterHit(projectiles[i].Shooter,
								projectiles[i].Position + Oak.V2toV3(-projectiles[i].Velocity * 2), Oak.V2toV3(-projectiles[i].Velocity));
							break;
						case ProjectileType.E10_Rocket:
							screen.soundBank.PlayCue("Rocket_Explode");

							Explode(projectiles[i].Shooter, projectiles[i].Position, 64, 64, projectiles[i].Damage);
							break;
						case ProjectileType.E11_4Gauss:
							screen.soundBank.PlayCue("Gauss_Hit");
							screen.particleEffectManager.Create_E11_4GaussHit(projectiles[i].Position, Oak.V2toV3(-projectiles[i].Velocity));
							break;
						case ProjectileType.E12_RedBlaster:
							screen.soundBank.PlayCue("Blaster_Hit");
							screen.particleEffectManager.Create_E12_RedBlasterHit(projectiles[i].Position, Oak.V2toV3(-projectiles[i].Velocity));
							break;
					}

					// Cleanup runs for every ended projectile, solid or not, before RemoveAt,
					// because the beam and model indexes are read from the element being removed.
					screen.particleEffectManager.AdditiveProjectileBeams.RemoveBeam(
						projectiles[i].BeamIndex);

					if (projectiles[i].IsSolid)
						screen.particleEffectManager.RocketProjectileModels.DeleteReservedModel(projectiles[i].ProjectileModelIndex);

					projectiles.RemoveAt(i);
				}
				else
				{
					// A projectile still in flight only gets trail effects here; Update never
					// moves it, and its position changes only through UpdatePosition.
					switch (projectiles[i].Type)
					{
						case ProjectileType.Rocket:
							// Each rocket type emits five smoke particles per update, each with a
							// random X and Z drift in [-0.5, 0.5) and no vertical drift.
							for (int j = 0; j < 5; j++)
								screen.particleEffectManager.NormalParticleSystem.CreateParticle(ParticleBehavior.RocketSmoke,
									projectiles[i].Position,
									new Vector3(-0.5f + (float)screen.rnd.NextDouble(), 0, -0.5f + (float)screen.rnd.NextDouble()),
									0.05f, 5, 1f, screen.particleEffectManager.PTile0[3]);
							break;
						case ProjectileType.E02_Rocket:
							for (int j = 0; j < 5; j++)
								screen.particleEffectManager.NormalParticleSystem.CreateParticle(ParticleBehavior.RocketSmoke,
									projectiles[i].Position,
									new Vector3(-0.5f + (float)screen.rnd.NextDouble(), 0, -0.5f + (float)screen.rnd.NextDouble()),
									0.05f, 5, 1f, screen.particleEffectManager.PTile0[3]);
							break;
						case ProjectileType.E10_Rocket:
							for (int j = 0; j < 5; j++)
								screen.particleEffectManager.NormalParticleSystem.CreateParticle(ParticleBehavior.RocketSmoke,
									projectiles[i].Position,
									new Vector3(-0.5f + (float)screen.rnd.NextDouble(), 0, -0.5f + (float)screen.rnd.NextDouble()),
									0.05f, 5, 1f, screen.particleEffectManager.PTile0[3]);
							break;
						// No trail for this type; the other beam types have no case here and also
						// do nothing.
						case ProjectileType.E01_RedLaser:
							break;
					}
				}
			}
		}
		/// <summary>
		/// Builds a projectile from shooter, damage, start position and range, then sets per-type
		/// speed, scale, visuals and death effect. dir is scaled, not normalized, so its length
		/// multiplies the speed. Example: a unit dir with Gauss gives velocity length 18.5, so
		/// range 740 lasts 40 UpdatePosition calls.
		/// </summary>
		public void SpawnProjectile(Character shooter, ProjectileType type, int damage, Vector3 position, Vector2 dir, int range)
		{
			Projectile p = new Projectile();
			p.Shooter = shooter;
			p.Damage = damage;
			p.Position = position;
			p.Type = type;
			p.RangeLeft = range;

			switch (type)
			{
				case ProjectileType.Laser:
					p.IsSolid = false;
					p.Velocity = dir * 15.5f;
					// Beam length comes from the weapon table entry matching this type, so beam
					// size follows the weapon data.
					p.LWHScale = new Vector3(15f, 15f, Weapon.Attr[(int)Weapon.WeaponType.Lasergun].BeamLength);
					p.BeamIndex = screen.particleEffectManager.AdditiveProjectileBeams.CreateBeam(
						screen.particleEffectManager.AdditiveProjectileBeams.LaserBeam, p.LWHScale, Oak.V2ToAngle(dir), p.Position, 1);
					p.DeathEffect = ParticleEffectManager.EnemyDeathEffect.ParticleExplode;
					break;
				case ProjectileType.Gauss:
					p.IsSolid = false;
					p.Velocity = dir * 18.5f;
					p.LWHScale = new Vector3(7.5f, 7.5f, Weapon.Attr[(int)Weapon.WeaponType.Gaussgun].BeamLength);
					p.BeamIndex = screen.particleEffectManager.AdditiveProjectileBeams.CreateBeam(
						screen.particleEffectManager.AdditiveProjectileBeams.GaussBeam, p.LWHScale, Oak.V2ToAngle(dir), p.Position, 1);
					p.DeathEffect = ParticleEffectManager.EnemyDeathEffect.ParticleExplode;
					break;
				case ProjectileType.Blaster:
					p.IsSolid = false;
					p.Velocity = dir * 13.5f;
					p.LWHScale = new Vector3(18f, 18f, Weapon.Attr[(int)Weapon.WeaponType.Blaster].BeamLength);
					p.BeamIndex = screen.particleEffectManager.AdditiveProjectileBeams.CreateBeam(
						screen.particleEffectManager.AdditiveProjectileBeams.BlasterBeam, p.LWHScale, Oak.V2ToAngle(dir), p.Position, 1);
					p.DeathEffect = ParticleEffectManager.EnemyDeathEffect.ParticleExplode;
					break;
				case ProjectileType.Rocket:
					p.IsSolid = true;
					p.Velocity = dir * 13.5f;
					p.LWHScale = Vector3.One;
					// Solid types still get a beam, created with LaserBeam and a final argument of
					// 0 instead of 1, which lets removal in Update treat all types alike.
					p.BeamIndex = screen.particleEffectManager.AdditiveProjectileBeams.CreateBeam(
						screen.particleEffectManager.AdditiveProjectileBeams.LaserBeam, p.LWHScale, Oak.V2ToAngle(dir), p.Position, 0);

					// The model instance is reserved at identity and first gets a real transform
					// in UpdatePosition.
					p.ProjectileModelIndex = screen.particleEffectManager.RocketProjectileModels.CreateReservedInstance(Matrix.Identity);

					p.DeathEffect = ParticleEffectManager.EnemyDeathEffect.Explode;
					break;
				case ProjectileType.E01_RedLaser:
					p.IsSolid = false;
					p.Velocity = dir * 12.5f;
					p.LWHScale = new Vector3(12f, 12f, Weapon.Attr[(int)Weapon.WeaponType.E01_RedLaser].BeamLength);
					p.BeamIndex = screen.particleEffectManager.AdditiveProjectileBeams.CreateBeam(
						screen.particleEffectManager.AdditiveProjectileBeams.E01_RedLaserBeam, p.LWHScale, Oak.V2ToAngle(dir), p.Position, 1);
					p.DeathEffect = ParticleEffectManager.EnemyDeathEffect.ParticleExplode;
					break;
				case ProjectileType.E02_Rocket:
					p.IsSolid = true;
					p.Velocity = dir * 11.5f;
					p.LWHScale = Vector3.One;
					p.BeamIndex = screen.particleEffectManager.AdditiveProjectileBeams.CreateBeam(
						screen.particleEffectManager.AdditiveProjectileBeams.LaserBeam, p.LWHScale, Oak.V2ToAngle(dir), p.Position, 0);

					p.ProjectileModelIndex = screen.particleEffectManager.RocketProjectileModels.CreateReservedInstance(Matrix.Identity);

					p.DeathEffect = ParticleEffectManager.EnemyDeathEffect.Explode;
					break;
				case ProjectileType.E03_YellowArchLaser:
					p.IsSolid = false;
					p.Velocity = dir * 10.5f;
					p.LWHScale = new Vector3(32f, 32f, Weapon.Attr[(int)Weapon.WeaponType.E03_YellowArchLaser].BeamLength);
					p.BeamIndex = screen.particleEffectManager.AdditiveProjectileBeams.CreateBeam(
						screen.particleEffectManager.AdditiveProjectileBeams.E03_YellowArchLaserBeam, p.LWHScale, Oak.V2ToAngle(dir), p.Position, 1);
					p.DeathEffect = ParticleEffectManager.EnemyDeathEffect.ParticleExplode;
					break;
				case ProjectileType.E04_SniperGauss:
					p.IsSolid = false;
					p.Velocity = dir * 19.5f;
					p.LWHScale = new Vector3(9f, 9f, Weapon.Attr[(int)Weapon.WeaponType.E04_SniperGauss].BeamLength);
					p.BeamIndex = screen.particleEffectManager.AdditiveProjectileBeams.CreateBeam(
						screen.particleEffectManager.AdditiveProjectileBeams.E04_SniperGaussBeam, p.LWHScale, Oak.V2ToAngle(dir), p.Position, 1);
					p.DeathEffect = ParticleEffectManager.EnemyDeathEffect.ParticleExplode;
					break;
				case ProjectileType.E05_Gauss:
					p.IsSolid = false;
					p.Velocity = dir * 14.5f;
					p.LWHScale = new Vector3(15f, 15f, Weapon.Attr[(int)Weapon.WeaponType.E05_Gauss].BeamLength);
					p.BeamIndex = screen.particleEffectManager.AdditiveProjectileBeams.CreateBeam(
						screen.particleEffectManager.AdditiveProjectileBeams.E04_SniperGaussBeam, p.LWHScale, Oak.V2ToAngle(dir), p.Position, 1);
					p.DeathEffect = ParticleEffectManager.EnemyDeathEffect.ParticleExplode;
					break;
				case ProjectileType.E09_BigYellowBlaster:
					p.IsSolid = false;
					p.Velocity = dir * 9.5f;
					p.LWHScale = new Vector3(45f, 45f, Weapon.Attr[(int)Weapon.WeaponType.E09_BigYellowBlaster].BeamLength);
					p.BeamIndex = screen.particleEffectManager.AdditiveProjectileBeams.CreateBeam(
						screen.particleEffectManager.AdditiveProjectileBeams.E09_BigYellowBlasterBeam, p.LWHScale, Oak.V2ToAngle(dir), p.Position, 1);
					p.DeathEffect = ParticleEffectManager.EnemyDeathEffect.ParticleExplode;
					break;
				case ProjectileType.E10_Rocket:
					p.IsSolid = true;
					p.Velocity = dir * 13.5f;
					p.LWHScale = Vector3.One;
					p.BeamIndex = screen.particleEffectManager.AdditiveProjectileBeams.CreateBeam(
						screen.particleEffectManager.AdditiveProjectileBeams.LaserBeam, p.LWHScale, Oak.V2ToAngle(dir), p.Position, 0);

					p.ProjectileModelIndex = screen.particleEffectManager.RocketProjectileModels.CreateReservedInstance(Matrix.Identity);

					p.DeathEffect = ParticleEffectManager.EnemyDeathEffect.Explode;
					break;
				case ProjectileType.E11_4Gauss:
					p.IsSolid = false;
					p.Velocity = dir * 12.5f;
					p.LWHScale = new Vector3(42f, 42f, Weapon.Attr[(int)Weapon.WeaponType.E11_4Gauss].BeamLength);
					p.BeamIndex = screen.particleEffectManager.AdditiveProjectileBeams.CreateBeam(
						screen.particleEffectManager.AdditiveProjectileBeams.E11_4GaussBeam, p.LWHScale, Oak.V2ToAngle(dir), p.Position, 1);
					p.DeathEffect = ParticleEffectManager.EnemyDeathEffect.ParticleExplode;
					break;
				case ProjectileType.E12_RedBlaster:
					p.IsSolid = false;
					p.Velocity = dir * 11.5f;
					p.LWHScale = new Vector3(18f, 18f, Weapon.Attr[(int)Weapon.WeaponType.E12_RedBlaster].BeamLength);
					p.BeamIndex = screen.particleEffectManager.AdditiveProjectileBeams.CreateBeam(
						screen.particleEffectManager.AdditiveProjectileBeams.E12_RedBlasterBeam, p.LWHScale, Oak.V2ToAngle(dir), p.Position, 1);
					p.DeathEffect = ParticleEffectManager.EnemyDeathEffect.ParticleExplode;
					break;
			}

			// The list owns the projectile from here; Update frees its beam and model when it
			// ends.
			projectiles.Add(p);
		}
		/// <summary>
		/// Draws every reserved rocket model in one call, using the screen's vertex declaration and
		/// the given effect.
		/// </summary>
		public void DrawSolidProjectiles(Effect effect, bool shadowPass)
		{
			screen.particleEffectManager.RocketProjectileModels.Draw(effect, screen.DefaultVertexDeclaration);
		}

		/// <summary>
		/// Spawns an explosion effect and deals falloff damage and knockback to characters within
		/// damageRadius of position on the XZ plane.
		/// </summary>
		public void Explode(Character shooter, Vector3 position, float gfxRadius, float damageRadius, int damage)
		{
			// Effect size varies randomly from 0.9 up to just under 1.9 times gfxRadius.
			screen.particleEffectManager.CreateExplosion(position, (0.9f + (float)screen.rnd.NextDouble()) * gfxRadius);

			Vector2 wPos = Oak.V3toV2(position);
			// Square box of side 2 * damageRadius, used as a cheap overlap test before any
			// distance math.
			AABB2D boom = new AABB2D(new Vector2(wPos.X - damageRadius, wPos.Y - damageRadius),
				new Vector2(wPos.X + damageRadius, wPos.Y + damageRadius));
			Vector2 cPos;
			float power;

			// Iterates backward over all characters in the game, the shooter included, with no
			// team check here.
			for (int i = (screen.AllCharactersInGame.Count - 1); i >= 0; i--)
			{
				Character C = screen.AllCharactersInGame[i];

				if (!Oak.IntersectAABB2DvsAABB2D(ref C.AABB, ref boom))
					continue;

				cPos = Oak.V3toV2(C.Position);
				// Distance from the blast to the character's near edge; zero or less, when the
				// centre lies within HalfWidth of the blast, skips the character.
				power = Vector2.Distance(wPos, cPos) - C.HalfWidth;
				if (power <= 0) continue;

				// Both the range check and the ray cast from blast to character must pass for any
				// push or damage.
				if ((power < damageRadius) && screen.SpecialRayCast(wPos, cPos, null, -1, null))
				{
					// Linear falloff. Example: damageRadius 128, damage 100 and edge distance 32
					// give power 0.75, a push of 0.75 * 100 * 0.2 = 15 away from the blast, and
					// (int)75 + 1 = 76 damage.
					power = 1 - (power / damageRadius);
					C.OuterForce += Vector2.Normalize(cPos - wPos) * (power * damage * 0.2f);

					// The +1 makes any applied blast deal at least 1 damage.
					C.Damaged(shooter, (int)(power * damage) + 1, ParticleEffectManager.EnemyDeathEffect.Explode);
				}
			}
		}
	}
}
