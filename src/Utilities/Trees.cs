using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreTo.Utilities
{
    internal static class Trees
    {
        #region branch grafting and matching

        public static GH_Structure<T> GraftParallel<T>(this GH_Structure<T> primaryTree, GH_Structure<T> secondaryTree) where T : IGH_Goo
        {
            GH_Structure<T> grafted = new GH_Structure<T>();

            // if there is a tree or list that is not cleaned up and has the same number of branches, we can then match it.
            if (primaryTree.PathCount != secondaryTree.PathCount)
            {
                throw new ArgumentException("Trees must have the same number of branches.");
            }

            // for each branch graft a sequential number
            for (int bi = 0; bi < primaryTree.PathCount; bi++)
            {
                for (int pi = 0; pi < primaryTree.get_Branch(bi).Count; pi++)
                {
                    // Every branch of the secondary tree is copied once per item of the primary
                    // branch at the same index, under the primary path plus the item index.
                    // Example: primary branch {0} with 3 items and secondary branch with 2 items
                    // gives {0;0},{0;1},{0;2}, each holding those 2 items.
                    grafted.AppendRange(secondaryTree.get_Branch(bi), primaryTree.Paths[bi].AppendElement(pi));
                }
            }

            return grafted;
        }
        public static GH_Structure<T> CleanParallel<T>(GH_Structure<T> primaryTree, GH_Structure<T> secondaryTree, bool removeEmpty) where T : IGH_Goo
        {
            var secondaryClean = secondaryTree.ShallowDuplicate();

            // Trees must share paths and per-branch counts, otherwise index i in the primary
            // branch would not address the matching secondary item.
            if (!DoTreesMatchExactly(primaryTree, secondaryTree))
            {
                throw new ArgumentException("Secondary Tree must match the primary tree exactly.");
            }

            foreach (GH_Path path in primaryTree.Paths)
            {
                var primaryBranch = primaryTree.get_Branch(path);

                // Walks backwards so RemoveAt does not shift the indices still to be checked; this
                // relies on both branches having equal counts, enforced above.
                for (int i = primaryBranch.Count - 1; i >= 0; i--)
                {
                    if (primaryBranch[i] == null)
                    {
                        // Removing from the duplicate's data list leaves the input tree's own
                        // lists untouched, since ShallowDuplicate gives the copy its own lists.
                        secondaryClean.get_DataList(path).RemoveAt(i);
                    }
                }

                if (removeEmpty && secondaryClean.get_DataList(path).Count == 0)
                {
                    secondaryClean.RemovePath(path);
                }
            }

            return secondaryClean;
        }

        public static GH_Structure<T> RemoveEmptyBranches<T>(this GH_Structure<T> tree) where T : IGH_Goo
        {
            var treeClean = tree.ShallowDuplicate();

            // Reads paths and branches from the original tree while removing from the copy, so
            // indices stay aligned during the loop.
            for (int i = 0; i < tree.PathCount; i++)
            {
                if (tree.Branches[i].Count == 0)
                {
                    treeClean.RemovePath(tree.Paths[i]);
                }
            }

            return treeClean;
        }

        public static GH_Structure<T> GetMatchingBranches<T>(this GH_Structure<T> primaryTree, GH_Structure<T> secondaryTree) where T : IGH_Goo
        {
            var treeCleaned = secondaryTree.ShallowDuplicate();

            // Iterate all paths, removing non-matches
            for (int i = treeCleaned.Paths.Count - 1; i >= 0; i--)
            {
                var path = treeCleaned.Paths[i];

                // Remove the branch if the path is not in primaryTree
                if (!primaryTree.PathExists(path))
                {
                    treeCleaned.RemovePath(path);
                }
            }

            return treeCleaned;
        }

        public static GH_Structure<T> GraftMatch<T>(this GH_Structure<T> guideTree, GH_Structure<T> secondaryTree, bool matchingOnly, out int unmatchedGuideCount, out int unmatchedSecondaryCount) where T : IGH_Goo
        {
            GH_Structure<T> matchedTree = new GH_Structure<T>();

            var matchedGuidePaths = new HashSet<GH_Path>();
            var matchedSecondaryPaths = new HashSet<GH_Path>();

            foreach (GH_Path secondaryPath in secondaryTree.Paths)
            {
                foreach (GH_Path guidePath in guideTree.Paths)
                {
                    // A secondary path such as {0} matches every guide path that starts with it,
                    // e.g. {0;0} and {0;1}, so one secondary branch can be appended under several
                    // guide paths.
                    if (IsPathPrefix(secondaryPath, guidePath))
                    {
                        matchedTree.AppendRange(secondaryTree.get_Branch(secondaryPath), guidePath);
                        matchedGuidePaths.Add(guidePath);
                        matchedSecondaryPaths.Add(secondaryPath);
                    }
                }
            }

            // Counts come from the sets, so a path matched several times is counted once.
            unmatchedGuideCount = guideTree.PathCount - matchedGuidePaths.Count;
            unmatchedSecondaryCount = secondaryTree.PathCount - matchedSecondaryPaths.Count;

            // When nothing matched, the full (empty) matched tree is returned instead of a
            // filtered one.
            if (matchingOnly && matchedGuidePaths.Count > 0)
            {
                GH_Structure<T> matchingTree = new GH_Structure<T>();
                foreach (GH_Path path in matchedGuidePaths)
                {
                    if (matchedTree.PathExists(path))
                    {
                        matchingTree.AppendRange(matchedTree.get_Branch(path), path);
                    }
                }

                return matchingTree;
            }

            return matchedTree;
        }

        // Helper method to check if prefix is a prefix of fullPath
        private static bool IsPathPrefix(GH_Path prefix, GH_Path fullPath)
        {
            // A prefix longer than the full path can never match, and this also keeps the index
            // loop inside fullPath's bounds.
            if (prefix.Length > fullPath.Length)
            {
                return false;
            }

            for (int i = 0; i < prefix.Length; i++)
            {
                if (prefix.Indices[i] != fullPath.Indices[i])
                {
                    return false;
                }
            }

            return true;
        }

        // for grafted list and trees only - there is a fixed shift amount
        public static GH_Structure<T> ShiftMatch<T>(GH_Structure<T> treeToShift, int shiftDepth, bool shiftFromStart = false) where T : IGH_Goo
        {
            int pathDepthShift = shiftDepth;

            var shiftedTree = new GH_Structure<T>();

            foreach (GH_Path path in treeToShift.Paths)
            {
                // Guards both loops below against indexing past the path's end.
                if (path.Length < pathDepthShift)
                {
                    throw new ArgumentException("Secondary tree has branches with fewer levels than guide tree.");
                }

                // Create the shifted path by keeping 'shiftDepth' elements of the current path, from its start or its end
                GH_Path shiftedPath = new GH_Path();

                // Without shiftFromStart the first shiftDepth indices are kept; with it the last
                // ones. Example: {1;2;3} with depth 2 becomes {1;2} or {2;3}. Branches that
                // collapse to the same path are appended together.
                if (!shiftFromStart)
                {
                    for (int i = 0; i < pathDepthShift; i++)
                    {
                        shiftedPath = shiftedPath.AppendElement(path.Indices[i]);
                    }
                }
                else
                {
                    for (int i = path.Indices.Length - pathDepthShift; i < path.Indices.Length; i++)
                    {
                        shiftedPath = shiftedPath.AppendElement(path.Indices[i]);
                    }
                }

                shiftedTree.AppendRange(treeToShift.get_Branch(path), shiftedPath);
            }

            return shiftedTree;
        }

        // for origin lists / trees -  the shift amount is dictated by the guide tree depth
        public static GH_Structure<T> ShiftMatch<T>(GH_Structure<T> guideTree, GH_Structure<T> secondaryTree, bool shiftFromStart = false) where T : IGH_Goo
        {
            // Throws on an empty guide tree, since Paths[0] does not exist.
            int numberOfPathDimensions = guideTree.Paths[0].Length;

            // Check to see if this is a valid tree where the path shift amount can be determined.
            if (guideTree.Paths.Any(ghPath => ghPath.Length != numberOfPathDimensions))
            {
                throw new System.IO.InvalidDataException("Guide Tree does not have a consistent depth in all branches.");
            }

            return ShiftMatch(secondaryTree, numberOfPathDimensions, shiftFromStart);
        }
        #endregion

        #region validation

        public static bool DoParamTreesMatchPathsExactly(IGH_Param param1, IGH_Param param2)
        {
            // Check if the number of paths matches
            if (param1.VolatileData.PathCount != param2.VolatileData.PathCount)
            {
                return false;
            }

            // iterate each path to compare. We won't compare the count as we're looking for a valid grafted tree or valid matching list on the surface with curves tree
            for (int i = 0; i < param1.VolatileData.PathCount; i++)
            {
                // Compares paths by position, so the same paths in a different order count as a
                // mismatch.
                if (param1.VolatileData.Paths[i] != param2.VolatileData.Paths[i])
                {
                    return false;
                }
            }

            return true;
        }

        public static bool DoParamTreesMatchPathsAndCounts(IGH_Param param1, IGH_Param param2)
        {
            // Check if the number of paths matches
            if (param1.VolatileData.PathCount != param2.VolatileData.PathCount)
            {
                return false;
            }

            // iterate each path to compare the count.
            for (int i = 0; i < param1.VolatileData.PathCount; i++)
            {
                // Only counts are compared here; the paths themselves may differ.
                if (param1.VolatileData.get_Branch(i).Count != param2.VolatileData.get_Branch(i).Count)
                {
                    return false;
                }
            }

            return true;
        }

        public static bool DoParamTreesMatchExactly(IGH_Param param1, IGH_Param param2)
        {
            // Check if the number of paths matches
            if (!DoParamTreesMatchPathsExactly(param1, param2))
            {
                return false;
            }

            // iterate each path to compare the count.
            for (int i = 0; i < param1.VolatileData.PathCount; i++)
            {
                if (param1.VolatileData.get_Branch(i).Count != param2.VolatileData.get_Branch(i).Count)
                {
                    return false;
                }
            }

            return true;
        }

        public static bool DoTreesMatchPathsExactly<T>(GH_Structure<T> tree1, GH_Structure<T> tree2) where T : IGH_Goo
        {
            // Check if the number of paths matches
            if (tree1.PathCount != tree2.PathCount)
            {
                return false;
            }

            // iterate each path to compare. We won't compare the count as we're looking for a valid grafted tree or valid matching list on the surface with curves tree
            for (int i = 0; i < tree1.PathCount; i++)
            {
                if (tree1.get_Path(i) != tree2.get_Path(i))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool DoTreesMatchExactly<T>(GH_Structure<T> tree1, GH_Structure<T> tree2) where T : IGH_Goo
        {
            // Check if the number of paths matches
            if (!DoTreesMatchPathsExactly(tree1, tree2))
            {
                return false;
            }

            // iterate each path to compare the count.
            for (int i = 0; i < tree1.PathCount; i++)
            {
                if (tree1.get_Branch(i).Count != tree2.get_Branch(i).Count)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Determines if two GH_Structures are 'compatible' for downstream comparison or lacing.
        /// 
        /// Note that for Grasshopper's 'Lacing', to repeat the Secondary branch(es) it has based the pairings on the primary tree. (which is used to set the max count of pairings).
        /// In Grasshopper if the primary is a list and the attr tree creates more branches than geo items, it would repeat the last geo item. Unless DM/DL s defined.
        /// So, we're essentially replicating the Grasshopper logic because we want a function you can feed into a LINQ expression. Passing a lambda isn't allowed (I think).
        /// 
        /// However, this function reduces unnecessary complexity, and logic use the IGH_Structure type.
        /// 
        /// The key differences from Grasshopper are
        /// #1: We require the branches to count to be either (A) the same for all branches in both trees or (B) a single branch on either tree.
        /// In otherwords, so you have a tree with different counts within the branches, it won't assume the last item in the primary tree repeats.
        /// And a mismatch on branches means it will be 'incompatible'. This preventing any accidental type mismatches, that still may be type compatible - like curves and lines or surfaces and a brep.
        /// 
        /// #2: We return a Branch-to-Branch comparison. This is different than DataMapping.Flatten, which would be to compare across all branches, and using Item Indices.
        /// 
        /// #3: We correctly return 'false' if there's an indices subdivision mismatch. For Instance [something]:{i;i;i;}:{i;i;} vs [something]:{i;i}:{i;i}                                                                                                      
        /// 
        /// </summary>
        /// <param name="primaryTree"></param>
        /// <param name="secondaryTree"></param>
        /// <returns></returns>
        public static bool IsCompatibleTree(IGH_Structure primaryTree, IGH_Structure secondaryTree)
        {
            IList<GH_Path> primaryTreePaths = primaryTree.Paths;
            IList<GH_Path> secondaryTreePaths = secondaryTree.Paths;

            // if one of the branches just has 1 item. We're OK because the primary list or tree repeats. Even if 0, as we'd handle it in one of the branching methods & we need to handle 0
            if (primaryTreePaths.Count == 1 || secondaryTreePaths.Count == 1)
            {
                return true;
            }

            if (primaryTreePaths.Count != secondaryTreePaths.Count)
            {   // if the Branch Count (or indices for =) isn't identical, then we don't handle path validation, tried, but there's complexity around when it's OK to match up trees with different branch counts. Lists are simpler, or a list and a tree.
                return false;
            }
            else
            {
                bool isCompatible = true;
                for (int i = 0; i < primaryTreePaths.Count; i++)
                {
                    // Paths are compared by position, so both trees must list coincident paths in
                    // the same order.
                    if (!primaryTreePaths[i].IsCoincident(secondaryTreePaths[i]))
                    {
                        isCompatible = false;
                        break;
                    }
                }
                return isCompatible;
            }
        }

        /// <summary>
        /// Graft the geometry tree values against the attribute tree
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tree1"></param>
        /// <param name="tree2"></param>
        /// <returns></returns>
        public static bool CreateCompatibleTrees<T>(ref GH_Structure<T> tree1, ref GH_Structure<T> tree2) where T : IGH_Goo
        {
            // check if they're compatible via Trees.IsCompatibleTree()
            if (!IsCompatibleTree(tree1, tree2))
            {
                throw new ArgumentException("Geometry and Attribute trees are not compatible. Lists should have same length, or only 1 Attribute per branch.");
            }

            var geoTreePaths = tree1.Paths;
            var attTreePaths = tree2.Paths;

            // Check Base Condition - (1) Attribute passed in is not a tree. (2) Geometry is not a tree. 
            if (tree1.PathCount == 1 && tree2.PathCount == 1)
            {
                // return early if both are lists as this means there's nothing to graft - we return a simple list using AppendRange()
                var newTree = new GH_Structure<T>();
                // The attribute list takes the geometry list's path.
                newTree.AppendRange(tree2.Branches[0], tree1.Paths[0]);
                tree2 = newTree;
                return true;
            }
            else
            {
                bool geoIsList = tree1.PathCount == 1;
                bool attIsList = tree2.PathCount == 1;
                bool geoIsPrimary = true;

                // Note, if both lists - this method would not be called. So we don't need to test

                GH_Structure<T> treeToGraft = new GH_Structure<T>();
                GH_Structure<T> treeToRepeat = new GH_Structure<T>();

                // set the lists with the attTree as the one we'll graft and the geoTree as the one to repeat - if the attTree is a list
                if (attIsList && !geoIsList)
                {
                    treeToGraft = tree2;
                    treeToRepeat = tree1;
                    geoIsPrimary = false;
                }
                else
                {
                    treeToGraft = tree1;
                    treeToRepeat = tree2;
                }

                // If the grafting tree is a list. Graft the repeat tree, since there are no path offsets.
                if (treeToGraft.PathCount == 1)
                {
                    int graftItemCount = treeToGraft.Branches[0].Count;

                    // Validate the grafting tree (tree to shift) if there's a lacing secondary pairing.
                    bool isRepeatCompatible = true;
                    int repeatItemCount = treeToRepeat.Branches[0].Count;
                    var testTree = new GH_Structure<T>();
                    var testTree2 = new GH_Structure<T>();

                    int geoBranchOffset = 0; // if we graft an extra path element for geometry items are grafted

                    // With one branch in the grafting tree this loop checks only that branch's
                    // count against the first branch of the repeat tree.
                    foreach (List<T> geoBranch in treeToGraft.Branches)
                    {
                        if (geoBranch.Count != repeatItemCount)
                        {
                            isRepeatCompatible = false;
                            break;
                        }
                    }

                    // Equal counts mean the whole grafting list is paired with each repeat branch
                    // under index 0; otherwise each grafted item gets its own leading index.
                    if (isRepeatCompatible && repeatItemCount == graftItemCount)
                    {
                        foreach (GH_Path path in treeToRepeat.Paths)
                        {
                            testTree.AppendRange(treeToGraft.Branches[0], path.PrependElement(geoBranchOffset));
                            testTree2.AppendRange(treeToRepeat.get_DataList(path), path.PrependElement(geoBranchOffset));
                        }
                        geoBranchOffset++;
                    }
                    else // do the repeating inside the branch
                    {
                        foreach (T item in treeToGraft.Branches[0])
                        {
                            foreach (GH_Path path in treeToRepeat.Paths)
                            {
                                // Example: grafting items a and b against repeat paths {0} and {1}
                                // give a at {0;0},{0;1} and b at {1;0},{1;1}, with the repeat
                                // branches copied to the same paths.
                                testTree.Insert(item, path.PrependElement(geoBranchOffset), 0);
                                testTree2.AppendRange(treeToRepeat.get_DataList(path), path.PrependElement(geoBranchOffset));
                            }
                            geoBranchOffset++;
                        }
                    }

                    // set the listsToGraft back to assure the geoTree is in order [Shifted by GeoBranchCount if the att/attributeTree is first]
                    if (geoIsPrimary)
                    {
                        tree1 = testTree;
                        tree2 = testTree2;
                    }
                    else
                    {
                        tree2 = testTree;
                        tree1 = testTree2;
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
