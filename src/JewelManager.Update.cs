/*
 * Recomputes what one jewel socket does to the nodes around it. It gathers nodes under size 4 in
 * the jewel's radius band that are not sockets themselves, drops their earlier marks from this
 * socket, and resets the socket's own attributes. If the socket is allocated, it applies one of
 * three rules chosen by jewel kind, then marks each affected node with the socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace POEMate
{
    public static partial class JewelManager
    {
        public static void UpdateJeweledNode(SkillNode jewelNode)
        {
            var jewel = jewelNode.ContainJewel;
            var nodes = NodesInRadius(jewelNode, (int)jewel.Radius, (int)jewel.Radius2).Where(p => p.Size < 4 && !JeweledNodes.Contains(p)).ToList();
            if (!jewel.IsLeap) // leap marks are kept by UpdateActiveNodesStates
            {
                // This runs before the IsActive check, so an unallocated socket leaves no marks on
                // its nodes.
                nodes.ForEach(p => p.AffectedByJewelNodes.Remove(jewelNode));
            }
            // A single empty attribute stays whenever the socket is inactive or no rule below
            // fills it.
            jewelNode.Attributes = new string[] { "" };
            if (!jewelNode.IsActive)
            {
                return;
            }
            var affected = new List<SkillNode>();
            if (jewel.Name == "Unnatural Instinct")
            {
                // Allocated small (Size 1) nodes lose their attributes, and the socket takes those
                // of the unallocated small nodes in range.
                affected = nodes.Where(p => p.Size == 1 && p.IsActive).ToList();
                affected.ForEach(p => p.Attributes = new string[0]);
                jewelNode.Attributes = nodes.Where(p => p.Size == 1 && !p.IsActive).SelectMany(p => p.Attributes).ToArray();
            }
            else if (jewel.TransformJewel)
            {
                // TransformAttributes runs on every node in range, because ToList evaluates the
                // filter. A condition value that is not positive is passed as 1.
                affected = nodes.Where(p => p.TransformAttributes(jewel.AffectedKeys, jewel.TransformedKey, jewel.RestrictionKeys, jewel.ConditionValue > 0 ? jewel.ConditionValue : 1)).ToList();
            }
            else if ((jewel.AtLeast || jewel.Per) && jewel.AffectedKeys != null && jewel.ConditionValue > 0)
            {
                affected = nodes.Where(p => p.IsActive && p.Attributes.Any(a => jewel.AffectedKeys.Any(a.Contains))).ToList();
                var total = affected.SelectMany(p => p.Attributes).Where(a => jewel.AffectedKeys.Any(a.Contains)).Sum(a => SkillTree.ParseAttribute(a).Item2);
                // For example, Per with ConditionValue 10 and matched values summing to 25 gives
                // times 2, so "#" with BonusValue 5 becomes "10". AtLeast with the same numbers
                // gives times 1.
                var times = jewel.Per ? Math.Floor(total / jewel.ConditionValue) : (total >= jewel.ConditionValue ? 1 : 0);
                if (times > 0)
                {
                    jewelNode.Attributes = jewel.BonusText.Select((p, i) => p.Replace("#", string.Format("{0:0.##}", jewel.BonusValue[i] * times))).ToArray();
                }
            }
            affected.ForEach(p => p.AffectedByJewelNodes.Add(jewelNode));
        }
    }
}
