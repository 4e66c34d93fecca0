using UnityEngine;
using UnityEngine.UI;

namespace ZenneTix
{
    /// <summary>
    /// The radial fill shown while a hold-to-confirm button is held.
    /// </summary>
    public class FillHoldIndicator : MonoBehaviour
    {
        public Image fillImage;

        public void FillHoldIcon(float progress)
        {
            fillImage.fillAmount = progress;
        }

        public void ResetHoldIcon()
        {
            fillImage.fillAmount = 0;
        }
    }
}
