using UnityEngine;

namespace Cinemachine
{
    /// <summary>
    /// Interface for virtual camera components that are driven by a Brain.
    /// </summary>
    public interface ICinemachineCamera
    {
        /// <summary>Common display name for camera types</summary>
        string Name { get; }

        /// <summary>
        /// Gets the priority that this Virtual Camera brings to the table.
        /// Higher numbers win.
        /// </summary>
        /// <value>The priority for this camera</value>
        int Priority { get; set; }

        /// <summary>
        /// Default target for the LookAt of the camera.
        /// </summary>
        /// <value>The object that the camera wants to look at (the Aim target).
        /// </value>
        Transform LookAt { get; set; }

        /// <summary>Gets the current camera state of this virtual camera</summary>
        CameraState State { get; }

        /// <summary>Gets the equivalent of 'this' as Unity object, so we can bind to it.</summary>
        GameObject VirtualCameraGameObject { get; }

        /// <summary>Default target for the camera to follow</summary>
        Transform Follow { get; set; }

        /// <summary>
        /// Returns the live child virtual camera or this.  If this cam is live, then returns 
        /// the live child (if any) of this cam.  Example: if VcamA is live, and if VcamA's 
        /// standby child is VcamB, then VcamA.LiveChildOrSelf returns VcamB.  If vcamB 
        /// also has a live child (say VcamC), then VcamA.LiveChildOrSelf returns VcamC, because 
        /// that is what is actually driving CameraState.
        /// </summary>
        /// <returns>If this cam is live, then returns the live child (if any) of this cam.
        /// If this cam is not live, returns null.</returns>
        ICinemachineCamera LiveChildOrSelf { get; }

        /// <summary>
        /// If this is a CinemachineStateDrivenCamera, this will get the camera that is 
        /// the parent of this one.  Otherwise, it will return null.
        /// </summary>
        ICinemachineCamera ParentCamera { get; }

        /// <summary>
        /// Internal use only.  Called by CinemachineCore at designated update times
        /// so the vcam can position itself and track its targets.  Do not call
        /// this function.
        /// </summary>
        /// <param name="worldUp">Default world Up, set by the CinemachineBrain</param>
        /// <param name="deltaTime">Delta time for time-based effects (ignore if less than or equal to 0)
        /// </param>
        void UpdateCameraState(Vector3 worldUp, float deltaTime);

        /// <summary>
        /// Internal use only.  Called by CinemachineCore when making this the current
        /// camera.  Do not call this function.
        /// </summary>
        /// <param name="fromCam">The camera being deactivated.  May be null.</param>
        void OnTransitionFromCamera(ICinemachineCamera fromCam);
    }

    /// <summary>
    /// Interface for virtual camera components that are do procedural positioning.
    /// CinemachineVirtualCamera is a coordinator of CinemachineComponents conforming
    /// to this interface, and will invoke them at the apropriate time in the pipeline.
    /// </summary>
    public interface ICinemachineComponent
    {
        /// <summary>
        /// Is this component valid
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Returns the vcam that owns this component
        /// </summary>
        ICinemachineCamera VirtualCamera { get; }

        /// <summary>Mutate the CameraState</summary>
        /// <param name="curState">The current camera state</param>
        /// <param name="statePrevFrame">The previous frame's camera state</param>
        /// <param name="deltaTime">Delta time for time-based effects (ignore if less than 0)</param>
        /// <returns>The mutated CameraState</returns>
        CameraState MutateCameraState(
            CameraState curState, CameraState statePrevFrame, float deltaTime);

        /// <summary>Which pipeline stage this component implements</summary>
        CinemachineCore.Stage Stage { get; }
    }
}
