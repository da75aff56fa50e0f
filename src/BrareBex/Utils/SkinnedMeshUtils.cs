using UnityEngine;
using ProjectX.Player;
using SELDELOR.Utils;

namespace BrareBex.Utils {
    /// <summary>
    /// Static counterpart of MeshObject's bone copy, for use without a component.
    /// </summary>
    public class SkinnedMeshUtils {
        public SkinnedMeshUtils() {

        }

        public static void CopyBones(SkinnedMeshRenderer targetSMR, SkinnedMeshRenderer sourceSMR, GameObject skeleton) {
            //Null checks
            if (targetSMR == null) {
                Debug.LogError("CopyBones - targetSMR is NULL!!");
                return;
            }
            if (sourceSMR == null) {
                Debug.LogError("CopyBones - sourceSMR is NULL!!");
                return;
            }
            if (sourceSMR.bones == null) {
                Debug.LogError("CopyBones - sourceSMR bones is NULL!!");
                return;
            }
            // skeleton itself isn't null-checked; a null skeleton throws here rather than logging.
            if (skeleton.transform == null) {
                Debug.LogError("CopyBones - Skeleton Transform is NULL!!");
                return;
            }
            //* Copy SMR bone-by-bone
            int listLength = sourceSMR.bones.Length;
            Transform[] bones = new Transform[listLength];

            // Name match against the skeleton; each found bone keeps its source index, and
            // unmatched bones leave a null entry at their index.
            for (int index = 0; index < listLength; ++index) {
                if (sourceSMR.bones[index] == null) {
                    Debug.LogError("CopyBones - Source Bones is NULL!! - Index: " + index);
                    return;
                }
                //find the SMR bone string
                string strBoneName = sourceSMR.bones[index].name;
                //search the skeleton for the bone string
                Transform BoneXform = FindChildByName(strBoneName, skeleton.transform);
                //did we find the bone transform?
                if (BoneXform != null) {
                    //rectify the SMR bones to the skeleton bones
                    bones[index] = BoneXform;
                    //hand in the new list of bones at the end
                }
            }
            targetSMR.bones = bones;
        }
        //**************************************************
        private static Transform FindChildByName(string ThisName, Transform ThisGObj) {
            if (ThisGObj.name == ThisName) {
                return ThisGObj.transform;
            }

            Transform found = null;
            // Depth-first search that returns the first match, including the root itself.
            foreach (Transform child in ThisGObj) {
                found = FindChildByName(ThisName, child);
                if (found != null) {
                    return found;
                }
            }
            return null;
        }
    }
}
