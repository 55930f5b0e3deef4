/*
 * Drives a per-player battlefield camera rig that pans along world Z. The main instance fills slot
 * 0 of siegeCameras and the other fills slot 1, and AssignPlayerIndex leaves only the instance for
 * player index 0 or 1 active. Each frame Update does one of three things: it drags the rig so the
 * grabbed ground point stays under the pointer, coasts the rig with the averaged drag speed after
 * release, or eases it toward a hidden chase object. The scroll wheel, ScrollUp and ScrollDown,
 * the MoveTo tweens and SetChaseObjectPosition all move that chase object. Shakes offset
 * cameraTransform with Perlin noise, apart from the rig transform that Update moves.
 * RegisterGameplayUI must be called first, since until then Update keeps the camera hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class SiegeCameraControl : BaseCameraControl
    {
        public Transform cameraTransform;
        public bool isMain;
        public bool usePlayer1Controls, usePlayer2Controls;
        private Vector3 dragOriginScreen;
        private Vector3 dragOriginWorld;
        public float dragSpeed = 2f;
        public float scrollSpeed = 15f;
        public float boundsXMin;
        public float boundsXMax;
        public float boundsZMin;
        public float boundsZMax;
        private bool startCameraMoveP1 = false;
        private bool shouldCameraMoveP1 = false;
        private float timeCameraStartP1 = 0;
        private bool startCameraMoveP2 = false;
        private bool shouldCameraMoveP2 = false;
        private float timeCameraStartP2 = 0;
        public float lerpSpeed = 4f;
        public float cameraSpeedUpDuration = 0.5f;
        public float cameraEaseMagnitude = 0.5f;
        private float easeFactor;
        private Transform chaseObject;
        /// <summary>
        /// Gap kept between a card's Z and the chase target in SetChaseObjectPosition; the main
        /// camera subtracts it and the other adds it.
        /// </summary>
        private float zViewOffset = 14;

        public Plane groundPlane;
        public float groundPlaneHeight;
        /// <summary>
        /// Slot 0 holds the main camera and slot 1 the other; each instance writes itself in during
        /// Start.
        /// </summary>
        public static SiegeCameraControl[] siegeCameras = new SiegeCameraControl[2];
        public GameplayUI gameplayUI { get; private set; }

        /// <summary>
        /// The newest drag sample sits at index 0. The array is sized once in Start from
        /// dragVelocityAccuracy, so later changes to that field do not resize it.
        /// </summary>
        private float[] previousDragVelocities;
        public int dragVelocityAccuracy = 3;
        /// <summary>
        /// Units per second of coasting speed lost per second.
        /// </summary>
        public float dragDeceleration = 200;
        public float velocityClamp = 6000;
        private bool applyVelocityOnRelease = false;
        private float zVelocity = 0;
        private float previousZValue = 0;

        private bool scrollingDisabled = false;

        private Vector3 originalCameraLocalPosition;
        private Coroutine shakeCoroutine;

        /// <summary>
        /// chaseObject is created at the scene root, so its local and world positions are the same,
        /// and the clamps and tweens that use localPosition act in world space. The ground plane is
        /// horizontal at groundPlaneHeight, and all pointer rays are cast against it.
        /// </summary>
        void Start()
        {
            originalCameraLocalPosition = cameraTransform.localPosition;
            chaseObject = new GameObject().transform;
            chaseObject.name = "Camera For Player " + ((isMain ? 0 : 1)) + " Chase Target";
            chaseObject.transform.position = this.transform.position;
            groundPlane.SetNormalAndPosition(Vector3.up, new Vector3(0, groundPlaneHeight, 0));
            siegeCameras[isMain ? 0 : 1] = this;
            previousDragVelocities = new float[dragVelocityAccuracy];
        }

        public void RegisterGameplayUI(GameplayUI gameplayUI)
        {
            this.gameplayUI = gameplayUI;
        }

        void Update()
        {
            // Until RegisterGameplayUI has run, the camera object is kept inactive and nothing
            // else in Update happens.
            if (gameplayUI == null)
            {
                if( theCamera.gameObject.activeInHierarchy )
                {
                    theCamera.gameObject.SetActive(false);
                }
                return;
            }

            if( gameplayUI != null && !theCamera.gameObject.activeInHierarchy) {
                theCamera.gameObject.SetActive(true);
            }

            if (null == chaseObject)
            {
                return;
            }

            if (startCameraMoveP1 && Time.unscaledTime - timeCameraStartP1 > cameraSpeedUpDuration)
            {
                startCameraMoveP1 = false;
            }

            if (startCameraMoveP2 && Time.unscaledTime - timeCameraStartP2 > cameraSpeedUpDuration)
            {
                startCameraMoveP2 = false;
            }

            // Press: stores where the pointer ray meets the ground and cancels any coasting. If
            // the ray misses the plane, the previous origin is kept. Returning here skips the
            // easing toward the chase object for this frame.
            if ((Input.GetMouseButtonDown(0) && gameplayUI.playfieldClickDown && theCamera.pixelRect.Contains(Input.mousePosition) && !scrollingDisabled) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began && gameplayUI.playfieldClickDown && theCamera.pixelRect.Contains(Input.GetTouch(0).position) && !scrollingDisabled))
            {
                Ray theRay;
                if (Input.GetMouseButtonDown(0))
                {
                    theRay = theCamera.ScreenPointToRay(Input.mousePosition);
                }
                else
                {
                    theRay = theCamera.ScreenPointToRay(Input.GetTouch(0).position);
                }

                if (groundPlane.Raycast(theRay, out float rayDistance))
                {
                    dragOriginWorld = theRay.GetPoint(rayDistance);
                }

                zVelocity = 0;
                return;
            }
            else if ((Input.GetMouseButton(0) && gameplayUI.playfieldClick && theCamera.pixelRect.Contains(Input.mousePosition) && !scrollingDisabled) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Moved && gameplayUI.playfieldClick && theCamera.pixelRect.Contains(Input.GetTouch(0).position) && !scrollingDisabled))
            {
                // Drag: dragOriginWorld is not updated while dragging. Because the rig moves and
                // the camera moves with it, the next ray is cast from the new camera position, so
                // the grabbed spot keeps following the pointer.
                Ray theRay;
                float rayDistance = 0;

                Vector3 dragWorldPosition = dragOriginWorld;

                if (Input.GetMouseButton(0))
                {
                    theRay = theCamera.ScreenPointToRay( Input.mousePosition );
                }
                else
                {
                    theRay = theCamera.ScreenPointToRay( Input.GetTouch(0).position );
                }

                if (groundPlane.Raycast(theRay, out rayDistance))
                {
                    dragWorldPosition = theRay.GetPoint(rayDistance);

                    // Grabbing at z 10 with the pointer now hitting z 12 gives delta.z = -2, which
                    // moves the rig 2 units toward lower Z.
                    Vector3 delta = -new Vector3(0, 0, dragWorldPosition.z - dragOriginWorld.z);
                    //offset whole list
                    for (int i = previousDragVelocities.Length - 1; i > 0; i--)
                    {
                        previousDragVelocities[i] = previousDragVelocities[i - 1];
                    }

                    // Moves of 0.25 units or less neither move the rig nor add speed; they are
                    // recorded as a zero sample.
                    if (Mathf.Abs(delta.z) > 0.25f)
                    {
                        transform.Translate(delta, Space.World);
                        transform.position = new Vector3(
                            Mathf.Clamp(transform.position.x, boundsXMin, boundsXMax),
                            transform.position.y,
                            Mathf.Clamp(transform.position.z, boundsZMin, boundsZMax)
                        );

                        // Snaps the chase target to the rig so the easing step does not pull the
                        // rig back once the drag ends.
                        chaseObject.position = transform.position;

                        // Sample in units per second: delta.z of -0.5 over 0.016 s records -31.25,
                        // clamped to plus or minus velocityClamp.
                        previousDragVelocities[0] = Mathf.Clamp(delta.z / Time.unscaledDeltaTime, -velocityClamp, velocityClamp);
                    }
                    else
                    {
                        previousDragVelocities[0] = 0;
                    }
                    // Set even for zero samples, so any frame spent dragging leads to a velocity
                    // average on release.
                    applyVelocityOnRelease = true;
                }
                return;
            }
            else
            {
                // Release: the fling speed is the mean of all stored samples, zeros included;
                // samples 30, 24 and 0 give 18. The buffer is then cleared so the next drag starts
                // fresh.
                if (applyVelocityOnRelease)
                {
                    zVelocity = 0;
                    for (int i = 0; i < previousDragVelocities.Length; i++)
                    {
                        zVelocity += previousDragVelocities[i];
                    }
                    zVelocity = zVelocity / previousDragVelocities.Length;
                    applyVelocityOnRelease = false;
                    for (int i = 0; i < previousDragVelocities.Length; i++)
                    {
                        previousDragVelocities[i] = 0;
                    }
                }

                //if no input
                if (zVelocity != 0)
                {
                    // Coasting moves the rig itself and drags the chase target along with it.
                    // Speed then drops by dragDeceleration per second without crossing zero: 18
                    // with deceleration 200 over 0.016 s becomes 14.8. Every coasting frame
                    // returns before the easing step.
                    Vector3 delta = new Vector3(0, 0, zVelocity * Time.unscaledDeltaTime);
                    transform.Translate(delta, Space.World);

                    if (Mathf.Sign(zVelocity) > 0)
                    {
                        zVelocity = Mathf.Max(zVelocity - dragDeceleration * Time.unscaledDeltaTime, 0);
                    }
                    else
                    {
                        zVelocity = Mathf.Min(zVelocity + dragDeceleration * Time.unscaledDeltaTime, 0);
                    }

                    transform.position = new Vector3(
                        Mathf.Clamp(transform.position.x, boundsXMin, boundsXMax),
                        transform.position.y,
                        Mathf.Clamp(transform.position.z, boundsZMin, boundsZMax)
                    );
                    chaseObject.position = transform.position;

                    // Reaching either Z bound ends the coast at once.
                    if (transform.position.z == boundsZMax || transform.position.z == boundsZMin)
                    {
                        zVelocity = 0;
                    }
                    return;
                }
                else
                {
                    //Scroll wheel
                    float scrollWheel = Input.GetAxis("Mouse ScrollWheel");
                    // The wheel moves only the chase target, by scrollWheel * dragSpeed, with the
                    // sign reversed for the non-main camera. The rig follows through the easing
                    // step below.
                    if (scrollWheel != 0 && isMain && theCamera.pixelRect.Contains(Input.mousePosition) && !scrollingDisabled)
                    {
                        chaseObject.Translate(new Vector3(0f, 0f, scrollWheel * dragSpeed), Space.World);
                    }
                    else if (scrollWheel != 0 && !isMain && theCamera.pixelRect.Contains(Input.mousePosition) && !scrollingDisabled) {
                        chaseObject.Translate(new Vector3(0f, 0f, -scrollWheel * dragSpeed), Space.World);
                    }
                }
            }

            // Eases the rig by a fixed share of the remaining gap each frame: lerpSpeed 4 at 0.016
            // s closes 6.4 percent of it. Unscaled time keeps the camera moving while
            // Time.timeScale is 0.
            transform.position = Vector3.Lerp(transform.position, chaseObject.position, lerpSpeed * Time.unscaledDeltaTime);
            // The target is clamped only after the rig has eased toward it, so this frame's step
            // may use a target outside the bounds.
            chaseObject.localPosition = new Vector3(
                Mathf.Clamp(chaseObject.localPosition.x, boundsXMin, boundsXMax),
                chaseObject.localPosition.y,
                Mathf.Clamp(chaseObject.localPosition.z, boundsZMin, boundsZMax)
            );

            // Runs only on frames where the rig's Z changed. It fires ScrollToBase once the rig is
            // within 10 units of the end that MoveToPlayerCastle targets: boundsZMin for the main
            // camera and boundsZMax for the other.
            if (previousZValue != transform.position.z)
            {
                previousZValue = transform.position.z;
                if (TutorialUI.instance != null)
                {
                    if ((!isMain && transform.position.z + 10f >= boundsZMax) || (isMain && transform.position.z - 10f <= boundsZMin))
                    {
                        TutorialUI.instance.TriggerTutorialEvent(SharedDataDefinitions.Tutorial.TutorialFirstMatch, TutorialUI.TutorialAction.ScrollToBase);
                    }
                } 
            }
        }

        /// <summary>
        /// Tweens only the chase target's Z and keeps X and Y; Update's easing then carries the rig
        /// after it. The callback therefore fires when the tween ends, which can be before the rig
        /// arrives. The main camera's castle stop is 4 units inside boundsZMin, the other camera's
        /// 4 units inside boundsZMax.
        /// </summary>
        public void MoveToPlayerCastle(float duration, Action callback = null)
        {
            chaseObject.DOLocalMove(
                new Vector3(
                    chaseObject.localPosition.x,
                    chaseObject.localPosition.y,
                    isMain ? boundsZMin + 4f : boundsZMax - 4f
                ),
                duration
            )
            .OnComplete(
                () =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                }
            )
            .Play();
        }

        /// <summary>
        /// The opponent's end is the opposite bound itself, with no inset.
        /// </summary>
        public void MoveToOpponentCastle(float duration, Action callback = null)
        {
            chaseObject.DOLocalMove(
                new Vector3(
                    chaseObject.localPosition.x,
                    chaseObject.localPosition.y,
                    isMain ? boundsZMax : boundsZMin
                ),
                duration
            )
            .OnComplete(
                () =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                }
            )
            .Play();
        }

        /// <summary>
        /// The main camera stops 22 units inside boundsZMax and the other 18 units inside
        /// boundsZMin.
        /// </summary>
        public void MoveToOpponentTowers(float duration, Action callback = null)
        {
            chaseObject.DOLocalMove(
                new Vector3(
                    chaseObject.localPosition.x,
                    chaseObject.localPosition.y,
                    isMain ? boundsZMax - 22f : boundsZMin + 18f
                ),
                duration
            )
            .OnComplete(
                () =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                }
            )
            .Play();
        }


        /// <summary>
        /// The main camera stops 18 units inside boundsZMin and the other 22 units inside
        /// boundsZMax. With boundsZMin at -40, the main target is -22.
        /// </summary>
        public void MoveToPlayerTowers(float duration, Action callback = null)
        {
            chaseObject.DOLocalMove(
                new Vector3(
                    chaseObject.localPosition.x,
                    chaseObject.localPosition.y,
                    isMain ? boundsZMin + 18f : boundsZMax - 22f
                ),
                duration
            )
            .OnComplete(
                () =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                }
            )
            .Play();
        }

        /// <summary>
        /// Uses fixed Z targets instead of the bounds, so they do not follow changes to boundsZMin
        /// or boundsZMax.
        /// </summary>
        public void MoveToCenter(float duration, Action callback = null)
        {
            chaseObject.DOLocalMove(
                new Vector3(
                    chaseObject.localPosition.x,
                    chaseObject.localPosition.y,
                    isMain ? -20 : 22
                ),
                duration
            )
            .OnComplete(
                () =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                }
            )
            .Play();
        }

        /// <summary>
        /// Puts the chase target at world X 0 and offsets its Z from the card by zViewOffset: a
        /// card at z 30 gives 16 for the main camera and 44 for the other. Update then clamps that
        /// target to the bounds.
        /// </summary>
        public void SetChaseObjectPosition( Vector3 position, CardId cardId, CardRule rule, Action<Vector3, CardId, CardRule> positionCallback = null)
        {
            chaseObject.position = new Vector3(0, chaseObject.position.y, position.z + (isMain ? -zViewOffset : zViewOffset));

            if (positionCallback != null)
            {
                StartCoroutine(DoPositionCallbackWhenOnChaseObject(positionCallback, cardId, position, rule));
            }
        }

        /// <summary>
        /// Polls once a frame until the rig is within 1 unit of the chase target, measured in 3D,
        /// then passes back the card's position rather than the camera's. If the target moves in
        /// the meantime, the wait is for the new target.
        /// </summary>
        private IEnumerator DoPositionCallbackWhenOnChaseObject(Action<Vector3, CardId, CardRule> callback, CardId cardId, Vector3 position, CardRule rule)
        {
            while ((chaseObject.position - transform.position).magnitude > 1f)
            {
                yield return null;
            }

            callback(position, cardId, rule);
        }

        /// <summary>
        /// Player indices other than 0 and 1 deactivate both cameras.
        /// </summary>
        public override void AssignPlayerIndex(int playerIndex)
        {
            if (isMain)
            {
                gameObject.SetActive(playerIndex == 0);
            }
            else
            {
                gameObject.SetActive(playerIndex == 1);
            }
        }

        /// <summary>
        /// Empty slots are skipped, and so are cameras whose own GameObject is inactive.
        /// </summary>
        public static void ShakeCameras(float duration = 0.5f, float speed = 1, float magnitude = 0.1f)
        {
            for (int i = 0; i < siegeCameras.Length; i++)
            {
                if (siegeCameras[i] == null)
                {
                    continue;
                }

                if (siegeCameras[i].gameObject.activeSelf)
                {
                    siegeCameras[i].PlayShake(duration, speed, magnitude);
                }
            }
        }

        /// <summary>
        /// A new shake replaces the running one, so shakes never stack.
        /// </summary>
        public override void PlayShake(float duration = 0.5f, float speed = 1, float magnitude = 0.1f)
        {
            // Only a running shake is stopped, so any pending card position callback still runs.
            if (shakeCoroutine != null)
            {
                StopCoroutine(shakeCoroutine);
            }
            shakeCoroutine = StartCoroutine(Shake(duration, speed, magnitude));
        }

        /// <summary>
        /// Progress uses scaled Time.deltaTime, unlike the panning, so a shake stalls while
        /// Time.timeScale is 0. The random start picks a different stretch of noise for each shake.
        /// </summary>
        private IEnumerator Shake(float duration = 0.5f, float speed = 1, float magnitude = 0.1f)
        {
            float progress = 0;

            float randomStart = UnityEngine.Random.Range(-1000.0f, 1000.0f);

            while (progress < duration)
            {
                progress += Time.deltaTime;

                float percentComplete = progress / duration;
                // Full strength for the first half, then a linear fade to zero: at 75 percent
                // complete, 2 * 0.75 - 1 = 0.5, so damper is 0.5.
                float damper = 1.0f - Mathf.Clamp(2.0f * percentComplete - 1.0f, 0.0f, 1.0f);

                // map noise to [-1, 1]
                float alpha = randomStart + speed * percentComplete;
                // speed sets how far along the noise the whole shake travels. With speed 1 the
                // sample point moves one noise unit over the full duration, and a higher speed
                // gives a faster wobble. Each axis samples a different line through the same noise
                // field, so the three offsets differ.
                float x = Mathf.PerlinNoise(0, alpha) * 2.0f - 1.0f;
                float y = Mathf.PerlinNoise(alpha, 0) * 2.0f - 1.0f;
                float z = Mathf.PerlinNoise(alpha, alpha) * 2.0f - 1.0f;

                x *= magnitude * damper;
                y *= magnitude * damper;
                z *= magnitude * damper;

                // The offset is applied to cameraTransform, relative to the rest position stored
                // in Start, so it leaves alone the rig transform that drag and easing move.
                cameraTransform.localPosition = originalCameraLocalPosition + new Vector3(x, y, z);
                yield return null;
            }

            // Restores the exact rest position. A shake cut short by a new shake skips this
            // line.
            cameraTransform.localPosition = originalCameraLocalPosition;
        }

        /// <summary>
        /// Moves the chase target by one frame's worth, scrollSpeed * unscaledDeltaTime (15 at
        /// 0.016 s is 0.24 units), so a held scroll needs a call every frame. With
        /// usePlayer1Controls set only the main camera responds; otherwise only the other responds,
        /// with Z reversed. SetScrollingState does not block it.
        /// </summary>
        public void ScrollUp()
        {
            if (usePlayer1Controls)
            {
                if (isMain)
                {
                    chaseObject.Translate(0f, 0f, Time.unscaledDeltaTime * scrollSpeed, Space.World);
                }
            }
            else
            {
                if (!isMain)
                {
                    chaseObject.Translate(0f, 0f, Time.unscaledDeltaTime * -scrollSpeed, Space.World);
                }
            }
        }

        /// <summary>
        /// Same rules as ScrollUp, with each direction reversed.
        /// </summary>
        public void ScrollDown()
        {
            if (usePlayer1Controls)
            {
                if (isMain)
                {
                    chaseObject.Translate(0f, 0f, Time.unscaledDeltaTime * -scrollSpeed, Space.World);
                }
            }
            else
            {
                if (!isMain)
                {
                    chaseObject.Translate(0f, 0f, Time.unscaledDeltaTime * scrollSpeed, Space.World);
                }
            }
        }

        /// <summary>
        /// Blocks pointer press, drag and wheel input only. A coast already under way, the MoveTo
        /// tweens and ScrollUp/ScrollDown still move the camera.
        /// </summary>
        public void SetScrollingState(bool enabled)
        {
            scrollingDisabled = !enabled;
        }
    }

}
