using System;
using UnityEngine;

namespace KkUtilities
{
    /// <summary>
    /// The shop's wall clock: keeps the time of day and turns the hands to show it.
    /// </summary>
    public class ClockAnimator : MonoBehaviour
    {
        [Serializable]
        public class CustomTime
        {
            // Hours includes the fraction of the hour passed, Minutes and Seconds are what the clock face shows
            public float Hours;
            public int Minutes;
            public float Seconds;
        }

        public CustomTime m_customTime = new CustomTime();

        // Game seconds that pass for every real second
        public float timeAmplifier;

        public Transform hourHand;
        public Transform minuteHand;
        // The clock face's digits
        public TMPro.TMP_Text timeText;

        public void IncrementGameTime(float deltaTime)
        {
            float totalSeconds = Mathf.FloorToInt(m_customTime.Hours) * 3600f + m_customTime.Minutes * 60f + m_customTime.Seconds;
            totalSeconds += deltaTime * timeAmplifier;

            m_customTime.Hours = totalSeconds / 3600f;
            m_customTime.Minutes = Mathf.FloorToInt(totalSeconds / 60f) % 60;
            m_customTime.Seconds = totalSeconds % 60f;

            hourHand.localEulerAngles = new Vector3(0, 0, -(m_customTime.Hours % 12f) * 30f);
            minuteHand.localEulerAngles = new Vector3(0, 0, -(totalSeconds / 60f % 60f) * 6f);
            timeText.text = $"{Mathf.FloorToInt(m_customTime.Hours)}:{m_customTime.Minutes:00}";
        }
    }
}
