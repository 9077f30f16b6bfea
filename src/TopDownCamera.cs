/*
 * Keeps a perspective camera framing a group of target points from a fixed tilted direction.
 * Callers fill Targets, call Update each frame to recompute the matrices, and can nudge Zoom with
 * ZoomIn or ZoomOut. The constructor needs the graphics device's viewport for the aspect ratio.
 * Update centres on the targets' average, pulls back far enough to fit the widest spread, keeps
 * the view inside the map box, and eases the target point toward that goal.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;

namespace PhysCoop
{
    public class TopDownCamera
    {
        public Matrix Projection;
        public Matrix View;
        public Matrix ViewProjection;
        public Vector3 TargetPos;
        public Vector3 InvLookAtDir;
        public BoundingFrustum BoundingFrustum;
        /// <summary>
        /// One degree wider than Projection, so the culling frustum keeps objects at the screen
        /// edge.
        /// </summary>
        public Matrix CullingProjection;
        public Vector3 CamPos;
        public List<Vector3> Targets;

        public float ParticleScaling = 1f;

        // AABB of complete map, used to determine how near the camera can get to the border
        public AABB2D completeMapAABB;

        private const float heightRatio = 1f;

        private Vector3 goal;
        private float goalHeight;
        /// <summary>
        /// Used by Update as a lower bound on camera distance; the zoom methods keep it between
        /// minHeight and maxHeight.
        /// </summary>
        public float Zoom = 1900;

        private const float ZoomSpeed = 10;

        private const float camPosInsetHeightRatioX = 0.45f;
        private const float camPosInsetHeightRatioY = 0.2f;

        private const float maxHeight = 2500;
        private const float minHeight = 1600;

        private const float fieldOfView = MathHelper.PiOver4;



        public TopDownCamera(Vector3 StartTarget, AABB2D mapAABB)
        {
            completeMapAABB = mapAABB;

            // Direction from the target back to the camera: mostly up, tilted slightly toward +Z
            // and -X.
            InvLookAtDir = Vector3.Normalize(new Vector3(-0.05f, 1, 0.25f));

            TargetPos = StartTarget;
            Projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView, PhysCoop.graphics.GraphicsDevice.Viewport.AspectRatio, Math.Max(1, 600), 3000);
            CullingProjection = Matrix.CreatePerspectiveFieldOfView(fieldOfView + MathHelper.ToRadians(1), PhysCoop.graphics.GraphicsDevice.Viewport.AspectRatio, Math.Max(1, 600), 3000);
            CamPos = TargetPos + InvLookAtDir * (minHeight + Zoom);
            View = Matrix.CreateLookAt(CamPos, TargetPos, Vector3.Up);
            ViewProjection = View * Projection;
            BoundingFrustum = new BoundingFrustum(View * Projection);
            Targets = new List<Vector3>();
        }


        public void Update()
        {
            goal = Vector3.Zero;

            foreach (Vector3 pos in Targets)
                goal += pos;

            goal /= (float)Targets.Count;


            // Y is zeroed only after averaging, so the distances below still count each target's
            // height.
            goal.Y = 0;
            float maxDistance = 0;
            float distance = 0;
            foreach (Vector3 pos in Targets)
            {
                distance = Vector3.Distance(pos, goal);
                if (distance > maxDistance) maxDistance = distance;
            }

            // Distance rises one unit per unit of spread above 1600, held between Zoom and 2500.
            // Targets at x 0 and 800 give a goal at x 400 and a spread of 400, so 2000; with Zoom
            // at 1900 it stays 2000.
            goalHeight = MathHelper.Clamp(maxDistance * heightRatio + minHeight, MathHelper.Max(Zoom, minHeight), maxHeight);

            // Move camera
            float insetX = goalHeight * camPosInsetHeightRatioX;
            float insetY = goalHeight * camPosInsetHeightRatioY;
            if (goal.X > completeMapAABB.Max.X - insetX) goal.X = completeMapAABB.Max.X - insetX;
            if (goal.X < completeMapAABB.Min.X + insetX) goal.X = completeMapAABB.Min.X + insetX;
            if (goal.Z > completeMapAABB.Max.Y - insetY) goal.Z = completeMapAABB.Max.Y - insetY;
            if (goal.Z < completeMapAABB.Min.Y + insetY) goal.Z = completeMapAABB.Min.Y + insetY;

            // Moves a tenth of the remaining gap per call, so the view eases in; TargetPos.Y is
            // never changed.
            TargetPos.X += (goal.X - TargetPos.X) * .1f;
            TargetPos.Z += (goal.Z - TargetPos.Z) * .1f;

           // goalHeight is a distance along InvLookAtDir, not a pure vertical height.
           CamPos = TargetPos + InvLookAtDir * goalHeight;

            View = Matrix.CreateLookAt(CamPos, TargetPos, Vector3.Up);
            ViewProjection = View * Projection;
            // Rendering uses the tighter projection and culling uses the wider one.
            BoundingFrustum.Matrix = View * CullingProjection;

            // With goalHeight between 1600 and 2500, this gives 0.625 down to 0.4.
            ParticleScaling = 1000f / goalHeight;
        }

        public Vector2 WorldToScreenPos(Vector3 worldPos, ScreenManager screenManager)
        {
            // Uses an identity world matrix because worldPos is already in world space; the depth
            // component is dropped below.
            Vector3 screenPosition = screenManager.GraphicsDevice.Viewport.Project(worldPos, Projection, View, Matrix.Identity);

            // Convert the screen position into a position in the 2d space
            return new Vector2(screenPosition.X, screenPosition.Y);
        }


        public void ZoomOut()
        {
            if (Zoom < goalHeight)  // I don't want a weird delay when auto increasing and not increasing instantly --> This looks better
                Zoom = goalHeight;
            // Update uses Zoom as its lower bound, so each step here raises the automatic
            // distance: from a goalHeight of 2200, one call leaves Zoom at 2210.
            Zoom += ZoomSpeed;
            if (Zoom > maxHeight) Zoom = maxHeight;
        }

        public void ZoomIn()
        {
            if (Zoom > goalHeight)  // I don't want a weird delay when auto increasing and not increasing instantly --> This looks better
                Zoom = goalHeight;
            // Lowering Zoom only lets Update move closer; the spread term can still hold the
            // camera farther out.
            Zoom -= ZoomSpeed;
            if (Zoom < minHeight) Zoom = minHeight;
        }

    }
}
