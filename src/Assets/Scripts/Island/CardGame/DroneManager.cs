/*
 * Flies a drone between scene points, one point per routine, and drives its projection and sounds.
 * StartDroneRoutine fixes the start and destination and sets flying; Update then interpolates over
 * flightTime seconds each frame and clears flying on arrival. ResetDronePosition stops any flight
 * and snaps the drone back to restPoint.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CardGameIsland
{
    public class DroneManager : MonoBehaviour
    {
        public enum DroneRoutine
        {
            ProjectPlayerCreatures,
            ProjectPlayerSupports,
            ProjectOpponentCreatures,
            ProjectOpponentSupports,
            FlyAway,
            SlimePlayer,
            SlimeOpponent
        }

        /// <summary>
        /// Inspector pairing of a routine with the point the drone flies to for it.
        /// </summary>
        [System.Serializable]
        public class DroneRoutinePoint
        {
            public DroneRoutine routine;
            public Transform point;
        }

        public Transform drone;
        public Transform restPoint;
        public List<DroneRoutinePoint> routinePoints;
        public GameObject projection;
        public GameObject projectionFlash;
        public float flightTime = 0.4f;

        private const float flashTime = 0.2f;

        private bool flying;
        private float flightTimer;
        private Vector3 flightStart;
        private Vector3 flightDestination;

        private void Update()
        {
            if (!flying)
            {
                return;
            }

            flightTimer += Time.deltaTime;
            // Clamping makes the last frame land exactly on the destination: with flightTime 0.4
            // and a timer of 0.2 the drone is halfway, and any overshoot of the timer stays at the
            // end.
            drone.position = Vector3.Lerp(flightStart, flightDestination, Mathf.Clamp(flightTimer / flightTime, 0f, 1f));

            if (flightTimer >= flightTime)
            {
                flying = false;
            }
        }

        public void StartDroneRoutine(DroneRoutine routine)
        {
            // Only the four Project routines show the projection; FlyAway and the two Slime
            // routines hide it.
            bool projecting = routine == DroneRoutine.ProjectPlayerCreatures || routine == DroneRoutine.ProjectPlayerSupports ||
                              routine == DroneRoutine.ProjectOpponentCreatures || routine == DroneRoutine.ProjectOpponentSupports;
            projection.SetActive(projecting);

            // Starting from the current position lets a new routine take over mid-flight without a
            // jump.
            flightStart = drone.position;
            // Each routine passed in needs an entry in routinePoints, since Find gives null when
            // none matches.
            flightDestination = routinePoints.Find(p => p.routine == routine).point.position;
            flightTimer = 0f;
            flying = true;
        }

        public void FlashProjection(float pitch)
        {
            projectionFlash.SetActive(true);
            ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("DroneProjection", pitch);
            // The flash turns itself off after flashTime seconds; the pitch only affects the
            // sound.
            TimerUtility.AddTimer(flashTime, () => projectionFlash.SetActive(false));
        }

        public void ToggleDroneEngineSfx(bool toggle)
        {
            if (toggle)
            {
                ManagerUtility.GetManager<AudioManager>().PlayGlobalSound("DroneEngine");
            }
            else
            {
                ManagerUtility.GetManager<AudioManager>().StopGlobalSound("DroneEngine");
            }
        }

        public void ResetDronePosition()
        {
            // Clearing flying first stops Update from moving the drone off the rest point again.
            flying = false;
            drone.position = restPoint.position;
            projection.SetActive(false);
            projectionFlash.SetActive(false);
        }
    }
}
