/*
 * On Awake, loads the "PatchNotes" TextAsset from Resources and copies its text into the
 * TextMeshPro field; if the asset is missing, the field keeps its existing text.
 */
using UnityEngine;
using TMPro;

namespace SELDELOR.UI
{
    public class UIPatchNotes : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI patchNotesTMP;

        private TextAsset patchNotesText;

        private void Awake()
        {
            UpdatePatchNotesText();
        }

        private void UpdatePatchNotesText()
        {
            // The null check on patchNotesText means the asset is loaded at most once per
            // instance.
            if (patchNotesTMP != null && patchNotesText == null)
            {
                patchNotesText = Resources.Load<TextAsset>("PatchNotes");

                if (patchNotesText != null)
                {
                    patchNotesTMP.text = patchNotesText.text;
                }
            }
        }
    }
}
