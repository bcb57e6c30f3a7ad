/*
 * Holds bone index lists used as bone weights. BipedAnimationManager passes the three static lists
 * to its leg and arm layers, and FindInfluencedBones gathers a named bone plus every bone below
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XnaGame
{
    public class BipedBoneWeights
    {
        #region Bone weight lists
        public static List<int> AllBones;
        public static List<int> RightArmBones;
        public static List<int> LeftArmBones;
        #endregion

        public static List<int> FindInfluencedBones(XLibrary.ModelAnimationData animationData, string firstbone)
        {
            List<int> result = new List<int>();
            result.Add(animationData.BoneIndices[firstbone]);

            // A single forward scan finds the subtree only because parents have lower indices than
            // their children: a bone joins once its parent is in the list.
            for (int i = result[0] + 1; i < animationData.BoneIndices.Count; i++)
            {
                if (result.Contains(animationData.SkeletonHierarchy[i]))
                {
                    result.Add(i);
                }
            }

            return result;
        }
    }
}
