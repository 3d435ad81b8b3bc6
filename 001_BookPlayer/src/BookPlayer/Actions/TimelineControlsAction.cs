/*
 * Connects a scene's timeline control widgets to the TimelineComponent on the target node. The
 * widgets are play, pause and stop buttons, plus a progress bar with a draggable button. Start
 * finds the first scene child whose data holds "timeline_controls", picks its children by name and
 * registers pointer handlers on their mesh components. StopPlaying resets the timeline and removes
 * the same handlers. While isPlaying is set, Update places the progress button along the bar by
 * CurrentTime / TotalTime. Dragging the button or clicking the bar does the reverse: it projects
 * the pointer onto the bar and turns the distance into a time.
 */
using System.Collections;
using BookPlayer.Components;
using BookPlayer.Misc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace BookPlayer.Actions
{
    public class TimelineControlsAction : BaseAction
    {
        #region Fields

        private TimelineComponent timeline;
        private bool isPlaying;
        private Node playButton;
        private Node pauseButton;
        private Node stopButton;
        private Node progressHandler;
        private Node progressButton;
        private Node progressBar;
        /// <summary>
        /// The bar's end points in the bar's local space, taken from its "points" data and turned
        /// into world space each time they are used.
        /// </summary>
        private Vector3 point0;
        private Vector3 point1;
        /// <summary>
        /// Offset from the pointer to the progress button at press time, so a drag moves the button
        /// without snapping its centre to the pointer.
        /// </summary>
        private Vector3 deltaPosition;
        /// <summary>
        /// Records whether the timeline was playing when a press began, so release resumes only
        /// what the press paused.
        /// </summary>
        private bool resumeAfterDrag;

        #endregion

        #region Methods

        public TimelineControlsAction()
        {
        }

        #region Override

        public override void Start()
        {
            // base.Start runs before every early return below, so the action starts even when no
            // controls are found.
            base.Start();
            if (targetNode == null)
            {
                return;
            }

            timeline = targetNode.GetComponent<TimelineComponent>();
            if (timeline == null)
            {
                return;
            }

            Node timelineControlsNode = null;
            IEnumerator enumerator = scene.ChildrenEnumerator();
            while (enumerator.MoveNext())
            {
                var child = (Node)enumerator.Current;

                if (child.data.ContainsKey("timeline_controls"))
                {
                    timelineControlsNode = child;
                    break;
                }
            }

            if (timelineControlsNode == null)
            {
                return;
            }

            foreach (Node controlsChild in timelineControlsNode.children)
            {
                if (controlsChild == null)
                {
                    continue;
                }

                // Names must match exactly; other children are ignored, and a repeated name keeps
                // the last match.
                switch (controlsChild.name)
                {
                    case "PlayButton":
                        playButton = controlsChild;
                        break;
                    case "PauseButton":
                        pauseButton = controlsChild;
                        break;
                    case "StopButton":
                        stopButton = controlsChild;
                        break;
                    case "ProgressStateMask":
                    {
                        foreach (Node stateChild in controlsChild.children)
                        {
                            // Children without a mesh component are skipped because every handler
                            // is attached to a mesh component.
                            if (stateChild.meshComponent == null)
                            {
                                continue;
                            }

                            if (stateChild.name == "ProgressHandler")
                            {
                                progressHandler = stateChild;
                            }
                            else if (stateChild.name == "ProgressButton")
                            {
                                progressButton = stateChild;
                            }
                        }

                        break;
                    }
                    case "ProgressBar":
                    {
                        progressBar = controlsChild;
                        // The bar's data must hold at least two points; only the first two are
                        // used.
                        Vector3[] points =
                            progressBar.data.Get<Vector3[]>("points");
                        point0 = points[0];
                        point1 = points[1];

                        break;
                    }
                }
            }

            // Pause is wired only when play exists too; the pair starts with play shown and pause
            // hidden.
            if (playButton != null)
            {
                playButton.meshComponent.AddEvent(
                    EventTriggerType.PointerClick, PlayClicked
                );
                if (pauseButton != null)
                {
                    pauseButton.meshComponent.AddEvent(
                        EventTriggerType.PointerClick, PauseClicked
                    );
                    playButton.Visible = true;
                    pauseButton.Visible = false;
                }
            }

            if (progressHandler != null)
            {
                progressHandler.meshComponent.AddEvent(
                    EventTriggerType.PointerClick, ClickOnProgress
                );
            }

            if (stopButton != null)
            {
                stopButton.meshComponent.AddEvent(
                    EventTriggerType.PointerClick, StopClicked
                );
            }

            if (progressButton != null)
            {
                progressButton.meshComponent.AddEvent(
                    EventTriggerType.Drag, Drag
                );
                progressButton.meshComponent.AddEvent(
                    EventTriggerType.PointerDown, PointerDown
                );
                progressButton.meshComponent.AddEvent(
                    EventTriggerType.PointerUp, PointerUp
                );
            }
        }

        public override void StopPlaying()
        {
            base.StopPlaying();

            // Puts the timeline and the progress button back at the stopped state before the
            // handlers are removed.
            StopClicked(null);

            if (playButton != null)
            {
                playButton.meshComponent.RemoveEvent(
                    EventTriggerType.PointerClick, PlayClicked
                );
                if (pauseButton != null)
                {
                    pauseButton.meshComponent.RemoveEvent(
                        EventTriggerType.PointerClick, PauseClicked
                    );
                }
            }

            if (progressHandler != null)
            {
                progressHandler.meshComponent.RemoveEvent(
                    EventTriggerType.PointerClick, ClickOnProgress
                );
            }

            if (stopButton != null)
            {
                stopButton.meshComponent.RemoveEvent(
                    EventTriggerType.PointerClick, StopClicked
                );
            }

            if (progressButton != null)
            {
                progressButton.meshComponent.RemoveEvent(
                    EventTriggerType.Drag, Drag
                );
                progressButton.meshComponent.RemoveEvent(
                    EventTriggerType.PointerDown, PointerDown
                );
                progressButton.meshComponent.RemoveEvent(
                    EventTriggerType.PointerUp, PointerUp
                );
            }
        }

        private void PlayClicked(BaseEventData e)
        {
            if (timeline != null)
            {
                // The callback shows play again when playback ends by itself, when both buttons
                // exist.
                timeline.Resume(ShowPlayButton);
            }

            if (playButton != null && pauseButton != null)
            {
                playButton.Visible = false;
                // Pause is made fully opaque again before it is shown.
                pauseButton.Opacity = 1f;
                pauseButton.Visible = true;
            }

            isPlaying = true;
        }

        private void PauseClicked(BaseEventData e)
        {
            if (timeline != null)
            {
                timeline.Pause();
            }

            // Update runs while isPlaying is still true, so the button is placed once at the
            // paused time before updates stop.
            Update();

            ShowPlayButton();

            isPlaying = false;
        }

        private void StopClicked(BaseEventData e)
        {
            if (timeline != null)
            {
                timeline.Stop();
            }

            // Setting isPlaying for this one Update lets the guard in Update pass, so the button
            // moves to the stopped time.
            isPlaying = true;

            Update();

            ShowPlayButton();

            isPlaying = false;
        }

        // Play shows again in place of pause, when both buttons exist.
        private void ShowPlayButton()
        {
            if (playButton != null && pauseButton != null)
            {
                playButton.Visible = true;
                pauseButton.Visible = false;
            }
        }

        private void PointerDown(BaseEventData e)
        {
            PointerEventData pe = (PointerEventData)e;
            deltaPosition =
                progressButton.transform.position -
                pe.pressEventCamera.ScreenToWorldPoint(pe.position);
            // A drag pauses playback so the timeline does not move the button while the user holds
            // it.
            resumeAfterDrag = timeline.IsPlaying();
            if (resumeAfterDrag)
            {
                timeline.Pause();
            }
        }

        private void PointerUp(BaseEventData e)
        {
            if (resumeAfterDrag)
            {
                timeline.Resume(ShowPlayButton);
                resumeAfterDrag = false;
            }
        }

        private void Drag(BaseEventData e)
        {
            PointerEventData pe = (PointerEventData)e;

            // Pointer and bar are both in world space; the grab offset keeps the button's relation
            // to the pointer.
            Vector3 position = pe.pressEventCamera.ScreenToWorldPoint(pe.position);
            position += deltaPosition;

            Vector3 p0 = progressBar.transform.TransformPoint(point0);
            Vector3 p1 = progressBar.transform.TransformPoint(point1);

            float length = (p1 - p0).magnitude;

            // A bar of zero length is skipped, which also avoids dividing by zero.
            if (length > 0f)
            {
                position = Math.FindClosestPointToLine(p0, p1, position);
                progressButton.transform.position = position;

                // The fraction is the distance from the bar's start: on a bar 4 units long, a
                // point 1 unit in gives 0.25, which maps to a quarter of TotalTime.
                float t = (position - p0).magnitude / length;
                timeline.SetTime(t * timeline.TotalTime);
            }
        }

        private void ClickOnProgress(BaseEventData e)
        {
            PointerEventData pe = (PointerEventData)e;

            Vector3 position = pe.pressEventCamera.ScreenToWorldPoint(pe.position);
            // Adds the offset stored by the last PointerDown on the progress button.
            position += deltaPosition;

            Vector3 p0 = progressBar.transform.TransformPoint(point0);
            Vector3 p1 = progressBar.transform.TransformPoint(point1);

            float length = (p1 - p0).magnitude;

            if (length > 0f)
            {
                // A click pauses, seeks and then resumes through PointerUp, so playing content
                // keeps playing from the new time.
                resumeAfterDrag = timeline.IsPlaying();
                if (resumeAfterDrag)
                {
                    timeline.Pause();
                }

                position = Math.FindClosestPointToLine(p0, p1, position);
                if (progressButton != null)
                {
                    progressButton.transform.position = position;
                }

                float t = (position - p0).magnitude / length;
                timeline.SetTime(t * timeline.TotalTime);
                PointerUp(e);
            }
        }

        #endregion

        #region Updatable

        public override void Update()
        {
            base.Update();

            if (!isPlaying || timeline == null || timeline.TotalTime <= 0f ||
                progressButton == null || progressBar == null)
            {
                return;
            }

            // At CurrentTime 3 of TotalTime 12, t is 0.25, so the button sits a quarter of the way
            // from point0 to point1.
            float t = timeline.CurrentTime / timeline.TotalTime;
            progressButton.transform.position = Vector3.Lerp(
                progressBar.transform.TransformPoint(point0),
                progressBar.transform.TransformPoint(point1), t
            );
        }
        #endregion

        #endregion
    }
}
