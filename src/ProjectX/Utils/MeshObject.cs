/*
 * Builds and manages one GameObject that renders a skinned mesh copied from another renderer,
 * rebinding the copy's bones by name onto a given skeleton. SetMesh creates or reuses that
 * GameObject and makes sure it has a SkinnedMeshRenderer. It then shares the source's mesh and
 * materials and calls CopyBones, which finds each source bone through a depth-first name search.
 * The texture-swapping overload runs the basic SetMesh first and then edits that renderer's
 * materials. Reset, Hide, Show and SetBlendShapeWeight act on meshObjGO and smr, so they do
 * nothing until Init or SetMesh has created them.
 */
using UnityEngine;
using BrareBex.Utils;
using SELDELOR.Utils;

namespace ProjectX.Utils {
    public class MeshObject : MonoBehaviour {
        /// <summary>
        /// Holds the GameObject created by Init or SetMesh; null before either runs and after
        /// Reset.
        /// </summary>
        private GameObject meshObjGO;
        private SkinnedMeshRenderer smr;
        /// <summary>
        /// Reflects only the last Show or Hide call, not the GameObject's real state, so it reads
        /// false after SetMesh even though the new object is active.
        /// </summary>
        private bool bActive = false;

        //*********************************************************
        private static bool bDebug = false;

        //  Properties   ///
        public GameObject MeshObjGO => meshObjGO;
        public SkinnedMeshRenderer SMR => smr;

        //************************************************************************
        public void Init(string name) {
            // Creates a bare GameObject at scene root with no renderer; because smr stays null, a
            // later SetMesh reuses this object instead of destroying it.
            meshObjGO = new GameObject(name);
        }
        //***************************************************************
        public GameObject SetMesh(SkinnedMeshRenderer sourceSMR, GameObject parent, string name, GameObject skeleton) {
            //** check if sourceSMR is null
            if (sourceSMR != null) {
                //debug
                if (bDebug) {
                    DebugLog.Log(this, "SetMesh Info ... ");
                    if (smr == null) {
                        DebugLog.Log(this, "SMR is NULL");
                    }
                    if (meshObjGO == null) {
                        DebugLog.Log(this, "meshObjGO is NULL");
                    }
                    else {
                        DebugLog.Log(this, "Old Name: " + meshObjGO.name);
                    }
                    DebugLog.Log(this, "New Name: " + name);
                }
                //if existing mesh is the same name, destroy it (new one will be created below)
                if (smr != null && meshObjGO != null && name == meshObjGO.name) {
                    if (bDebug) {
                        DebugLog.Log(this, "SetMesh - Old Mesh GO: " + meshObjGO.name);
                    }
                    // Unity destroys the object at the end of the frame; clearing the reference
                    // makes the next step create a fresh object instead of reusing the dying one.
                    Destroy(meshObjGO);
                    meshObjGO = null;
                }
                if (bDebug) {
                    DebugLog.Log(this, "SetMesh - New Mesh: " + sourceSMR.name + ", New Mesh GO: " + name);
                }
                //create the mesh GO if null
                if (meshObjGO == null) {
                    meshObjGO = new GameObject(name);
                }
                // parent is dereferenced without a null check, and the object is reparented on
                // every call, including when it was reused.
                meshObjGO.transform.parent = parent.transform;

                //** Ask for existing SMR on the meshObjGO
                smr = meshObjGO.GetComponent<SkinnedMeshRenderer>();
                //attach SMR if null ... add component if not already existing
                if (smr == null) {
                    smr = meshObjGO.AddComponent<SkinnedMeshRenderer>();
                }

                //assign the source mesh to the new SMR
                smr.sharedMesh = sourceSMR.sharedMesh;
                // Materials, like the mesh above, are shared by reference with the source, so
                // editing those assets changes both renderers.
                smr.sharedMaterials = sourceSMR.sharedMaterials;

                //Bone copy
                CopyBones(smr, sourceSMR, skeleton);

                // Shadows are turned off whatever the source uses, while quality is copied;
                // updateWhenOffscreen keeps the renderer skinning and updating its bounds when not
                // visible.
                smr.receiveShadows = false;
                smr.updateWhenOffscreen = true;
                smr.quality = sourceSMR.quality;
                smr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            // When sourceSMR is null nothing changes and the current object, possibly null, is
            // returned.
            return meshObjGO;
        }
        //*******************************************************************
        //duplicate of SetMesh - this one does an Auto-Swap of the atlased Texture for an NPC-specific Atlased Texture
        public SkinnedMeshRenderer SetMesh(SkinnedMeshRenderer sourceSMR, GameObject parent, string name, GameObject skeleton, Texture swapTexture, string swapTextureStr) {
            SkinnedMeshRenderer returnSMR = null;
            // The base overload does the creation and bone copy; this one only edits materials
            // afterwards.
            GameObject newGO = SetMesh(sourceSMR, parent, name, skeleton);
            if (newGO != null) {
                //** swap out the outfit textures in the atlased texture
                returnSMR = newGO.GetComponent<SkinnedMeshRenderer>();
                // Uses per-renderer material instances, so only this renderer gets the swapped
                // texture.
                if (swapTexture != null && swapTextureStr != null && swapTextureStr != string.Empty) {
                    Material[] smrMats = returnSMR.materials;
                    foreach (Material m in smrMats) {
                        Texture mt = m.GetTexture("_MainTex");
                        // The match is a substring test on the texture name: a swapTextureStr of
                        // "Outfit" matches a texture named "NPC_Outfit_Atlas", and every matching
                        // material slot is replaced.
                        if (mt.name.Contains(swapTextureStr)) {
                            m.SetTexture("_MainTex", swapTexture);
                        }
                    }
                }
            }
            // Null when the base SetMesh returned null, for example when sourceSMR was null and no
            // object existed yet.
            return returnSMR;
        }
        //*******************************************************************
        public SkinnedMeshRenderer GetMesh() {
            return smr;
        }
        public GameObject GetMeshObj() {
            return meshObjGO;
        }
        //*******************************************************************
        /// <summary>
        /// Copies bone list from other SMR
        /// </summary>
        /// <param name="targetSMR"></param>
        /// <param name="sourceSMR"></param>
        /// <param name="skeleton"></param>
        private void CopyBones(SkinnedMeshRenderer targetSMR, SkinnedMeshRenderer sourceSMR, GameObject skeleton) {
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
            if (skeleton.transform == null) {
                Debug.LogError("CopyBones - Skeleton Transform is NULL!!");
                return;
            }
            //* Copy SMR bone-by-bone
            int listLength = sourceSMR.bones.Length;
            // The array has the source's length so that bone indices stored in the shared mesh
            // still point to the right slots.
            Transform[] bones = new Transform[listLength];

            for (int index = 0; index < listLength; ++index) {
                if (sourceSMR.bones[index] == null) {
                    Debug.LogError("CopyBones - Source Bones is NULL!! - Index: " + index);
                    // Returning here leaves targetSMR.bones untouched; the partly filled array is
                    // dropped.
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
                    // Matched bones keep their source index, so a missing bone leaves a null entry
                    // at its own slot.
                    //hand in the new list of bones at the end
                }
            }
            // Bones are assigned once, after all lookups, as one array.
            targetSMR.bones = bones;
        }
        //**************************************************
        private Transform FindChildByName(string ThisName, Transform ThisGObj) {
            // Depth-first, preorder search: the node itself is tested before its children, so the
            // skeleton root can match, and with duplicate names the first hit in child order wins.
            if (ThisGObj.name == ThisName) {
                return ThisGObj.transform;
            }

            Transform found = null;
            foreach (Transform child in ThisGObj) {
                found = FindChildByName(ThisName, child);
                if (found != null) {
                    return found;
                }
            }
            return null;
        }
        //**************************************************
        public void Reset() {
            // Only the GameObject is destroyed here; smr keeps its reference and bActive keeps its
            // last value.
            if (meshObjGO != null) {
                if (bDebug) {
                    DebugLog.Log(this, "Destroying Mesh Obj: " + meshObjGO.name);
                }
                Destroy(meshObjGO);
                meshObjGO = null;
            }
        }
        //**************************************************
        public void Hide() {
            if (meshObjGO != null) {
                if (bDebug) {
                    DebugLog.Log(this, "Mesh Obj Hide: " + meshObjGO.name);
                }
                // Hide and Show change bActive only when an object exists; with none they just log
                // in debug mode.
                meshObjGO.SetActive(false);
                bActive = false;
            }
            else {
                if (bDebug) {
                    DebugLog.Log(this, "Mesh Obj GO is NULL!!");
                }
            }
        }
        //**************************************************
        public void Show() {
            if (meshObjGO != null) {
                if (bDebug) {
                    DebugLog.Log(this, "Mesh Obj Show: " + meshObjGO.name);
                }
                meshObjGO.SetActive(true);
                bActive = true;
            }
            else {
                if (bDebug) {
                    DebugLog.Log(this, "Mesh Obj GO is NULL!!");
                }
            }
        }
        //**************************************************
        public bool IsActive() {
            return bActive;
        }
        //*******************************************************************
        public void SetBlendShapeWeight(int blendShapeIndex, float weight) {
            // Skipped when there is no renderer, no mesh or no blend shapes; blendShapeIndex
            // itself is passed through unchecked.
            if (smr != null && smr.sharedMesh != null && smr.sharedMesh.blendShapeCount > 0) {
                smr.SetBlendShapeWeight(blendShapeIndex, weight);
            }
        }
        //****************************************
        public GameObject CreateAttachment(GameObject bundleGameObj, GameObject parentObj, GameObject skeletonObj) {
            GameObject newObj = null;

            if (bundleGameObj != null && parentObj != null) {
                //find SMR ... only use the first one found
                SkinnedMeshRenderer[] smrList = bundleGameObj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                if (smrList.Length > 0) {
                    foreach (SkinnedMeshRenderer curSMR in smrList) {
                        if (bDebug) {
                            DebugLog.Log(this, "Found SMR, Creating Attachment, SMR: " + curSMR.name);
                        }
                        // Only the first renderer in hierarchy order is used; the loop always
                        // breaks after it.
                        newObj = CreateAttachmentMesh(curSMR, parentObj, skeletonObj);
                        //get out of the loop after first one found
                        break;
                    }
                }
            }
            //position the child object in the right spot
            if (newObj != null) {
                if (parentObj != null) {
                    // The object was already parented in SetMesh; this then resets the local pose
                    // so it sits at the parent's origin, and it starts hidden.
                    newObj.transform.parent = parentObj.transform;
                }
                newObj.transform.localPosition = Vector3.zero;
                newObj.transform.localRotation = Quaternion.identity;
                newObj.SetActive(false);
            }
            return newObj;
        }
        //**************************************************
        private GameObject CreateAttachmentMesh(SkinnedMeshRenderer sourceSMR, GameObject parentObj, GameObject skeletonObj) {
            // Each call adds a new MeshObject to parentObj, and that component, not this one,
            // holds the attachment's renderer and object.
            MeshObject mo = parentObj.AddComponent<MeshObject>();
            // The attachment object is always named "AttachmentMesh".
            GameObject newMeshGO = mo.SetMesh(sourceSMR, parentObj, "AttachmentMesh", skeletonObj);
            return newMeshGO;
        }
    }
}
