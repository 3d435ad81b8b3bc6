/*
 * Locks the screen to portrait or landscape while still letting it turn between the two directions
 * of that family. Setting Orientation enables autorotation only for the chosen family, forces a
 * concrete orientation, raises onOrientationChange and marks an update as pending. Update then
 * waits until the screen reports that forced orientation before switching to AutoRotation.
 * Assigning the current value does nothing.
 */
using System;
using UnityEngine;

namespace BookPlayer {

    public class ScreenOrientationManager : MonoBehaviour {

        public enum ScreenOrientation
        {
            Unknown,
            Portrait,
            Landscape
        }

        //events
        public event Action<ScreenOrientation> onOrientationChange;

        //screen orientation
        private ScreenOrientation orientation;

        //iOS/Unity bug fix, we should check actual device orientation
        private UnityEngine.ScreenOrientation screenOrientation;
        /// <summary>
        /// Set after an orientation is forced, and cleared by Update once the screen has reached
        /// it.
        /// </summary>
        private bool updateOrientation;

        public ScreenOrientation Orientation {
            get
            {
                return orientation;
            }
            set
            {
                if (orientation != value)
                {
                    DeviceOrientation devOrientation = Input.deviceOrientation;

                    // Lying flat, the device reports no direction, so a current landscape screen
                    // orientation stands in for it; a flat device in portrait stays unresolved.
                    if (devOrientation == DeviceOrientation.FaceUp || devOrientation == DeviceOrientation.FaceDown)
                    {
                        if (UnityEngine.Screen.orientation == UnityEngine.ScreenOrientation.LandscapeLeft)
                        {
                            devOrientation = DeviceOrientation.LandscapeLeft;
                        }
                        else
                                        if (UnityEngine.Screen.orientation == UnityEngine.ScreenOrientation.LandscapeRight)
                        {
                            devOrientation = DeviceOrientation.LandscapeRight;
                        }
                    }

                    orientation = value;

                    if (orientation == ScreenOrientation.Portrait)
                    {

                        Screen.autorotateToPortrait = true;
                        Screen.autorotateToPortraitUpsideDown = true;
                        Screen.autorotateToLandscapeLeft = false;
                        Screen.autorotateToLandscapeRight = false;

                        // Preference order: the device's own portrait direction, then the current
                        // screen if it is already portrait, then plain Portrait.
                        if (devOrientation == DeviceOrientation.PortraitUpsideDown)
                        {
                            Screen.orientation = screenOrientation = UnityEngine.ScreenOrientation.PortraitUpsideDown;
                        }
                        else
                                if (devOrientation == DeviceOrientation.Portrait)
                        {
                            Screen.orientation = screenOrientation = UnityEngine.ScreenOrientation.Portrait;
                        }
                        else
                        if (Screen.orientation != UnityEngine.ScreenOrientation.Portrait && Screen.orientation != UnityEngine.ScreenOrientation.PortraitUpsideDown)
                        {
                            Screen.orientation = screenOrientation = UnityEngine.ScreenOrientation.Portrait;
                        }
                        else
                        {
                            screenOrientation = Screen.orientation;
                        }

                    }
                    else
                    {

                        Screen.autorotateToLandscapeLeft = true;
                        Screen.autorotateToLandscapeRight = true;
                        Screen.autorotateToPortrait = false;
                        Screen.autorotateToPortraitUpsideDown = false;

                        // Landscape uses the same order: the device's direction, then the current
                        // screen if it is LandscapeLeft or LandscapeRight, then LandscapeRight.
                        if (devOrientation == DeviceOrientation.LandscapeLeft)
                        {
                            Screen.orientation = screenOrientation = UnityEngine.ScreenOrientation.LandscapeLeft;
                        }
                        else
                                if (devOrientation == DeviceOrientation.LandscapeRight)
                        {
                            Screen.orientation = screenOrientation = UnityEngine.ScreenOrientation.LandscapeRight;
                        }
                        else
                        if (Screen.orientation != UnityEngine.ScreenOrientation.LandscapeLeft &&
                            Screen.orientation != UnityEngine.ScreenOrientation.LandscapeLeft &&
                            Screen.orientation != UnityEngine.ScreenOrientation.LandscapeRight
                                )
                        {
                            Screen.orientation = screenOrientation = UnityEngine.ScreenOrientation.LandscapeRight;
                        }
                        else
                        {
                            screenOrientation = Screen.orientation;
                        }
                    }

                    //invoke orientation
                    if (onOrientationChange != null)
                    {
                        // Listeners hear of the change before the screen has settled; Update
                        // releases the lock later.
                        onOrientationChange(orientation);
                    }

                    updateOrientation = true;
                }
            }
        }

        void Update()
        {
            // AutoRotation is restored only once the screen reports the forced orientation; until
            // then the forced value stays in place.
            if (updateOrientation && Screen.orientation == screenOrientation)
            {
                Screen.orientation = UnityEngine.ScreenOrientation.AutoRotation;
                updateOrientation = false;
            }
        }
    }
}
