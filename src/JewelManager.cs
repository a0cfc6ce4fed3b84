/*
 * Manages jewels socketed in skill-tree nodes. Jewels holds definitions loaded from Jewels.json,
 * and JeweledNodes lists every socket that holds a jewel. Putting a jewel in or taking it out
 * updates the socket, flags the nodes within its radius, and triggers stats or active-state
 * rebuilds on App.skilltree. Radius tests measure Euclidean distance between node positions; an
 * optional inner radius turns the area into a ring, and Impossible Escape jewels centre on a named
 * keystone instead of their socket. Nodes keep UnmodifiedAttributes, so UpdateAllJeweledNodes can
 * reset affected nodes before reapplying jewels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace POEMate
{
	public static partial class JewelManager
	{
		public static List<SkillNode> JeweledNodes = new List<SkillNode>();

		public static Dictionary<string, Jewel> Jewels = new Dictionary<string, Jewel> ();

		/// <summary>
		/// Rewrites a node's attribute lines in place, testing every line against every affected
		/// key. On a change or an empty key, the line is optionally rescaled and stored. Returns
		/// true if any line matched, including *Special* matches, which leave the text unchanged.
		/// </summary>
		public static bool TransformAttributes(this SkillNode node, string[] AffectedKeys, string TransformedKey, string[] RestrictionKeys, double ValueModifier = 1)
		{
			var modified = false;

			if (AffectedKeys == null)
			{
				return false;
			}

			for (var index = 0; index < node.Attributes.Count(); index++)
			{
				foreach (var key in AffectedKeys)
				{
					if (RestrictionKeys != null)
					{
						// With restriction keys, a line containing none of them is skipped for
						// this key.
						if (RestrictionKeys.Any((p) => node.Attributes[index].Contains(p)) == false) //some stats are allowed for transform
						{
							continue;
						}
					}

					var transformedattribute = node.Attributes[index];
					if (key!="")//if key is "", it means only add the TransformedKey
					{
						transformedattribute = node.Attributes[index].Replace(key, TransformedKey);	
					}



					if ((node.Attributes[index] != transformedattribute)||(key==""))
					{
						modified = true;

						if (ValueModifier != 1)
						{
							var tuple = SkillTree.ParseAttribute(node.Attributes[index], false);
							var number = tuple.Item2;
							var isdecimal = (number > Math.Floor(number));
							// Scaling replaces the parsed number's text. Fractional values round
							// to one decimal with banker's rounding and whole values are floored,
							// so 7 times 1.5 gives 10 and 2.5 times 1.5 gives 3.8.
							transformedattribute = transformedattribute.Replace(number.ToString(), string.Format("{0:0.##}", isdecimal ? Math.Round(number * ValueModifier, 1, MidpointRounding.ToEven) : Math.Floor(number * ValueModifier)));
						}

						// *Special* reports a match without rewriting the line.
						if (TransformedKey != "*Special*")
						{
							node.Attributes[index] = transformedattribute;
						}
					}
				}
			}
			return modified;
		}

		public static void PutJewelIn(SkillNode jewelnode, string JewelName)
		{			
			if (jewelnode.ContainJewel != null && jewelnode.ContainJewel.Name != JewelName)
			{
				TakeJewelOut(jewelnode);	
			}
			// Empty only clears the socket through TakeJewelOut above, then rebuilds totals.
			if(JewelName=="Empty")
			{		
				App.skilltree.BuildStatsTotals(true);
				return;
			}
			// Unknown names return without rebuilding totals, though any different previous jewel
			// has already been removed.
			if (!Jewels.ContainsKey(JewelName))
			{
				return;
			}

			var jewel = Jewels[JewelName];
			jewelnode.ContainJewel = jewel;
			jewelnode.Name = jewel.Name;

			var nodes = NodesInRadius(jewelnode, (int)jewel.Radius, (int)jewel.Radius2);
			nodes.Remove(jewelnode);

			foreach (var node in nodes)
			{
				node.InJewelRadius = true;
			}
			// The socket's own text becomes one empty line, and TakeJewelOut restores it from
			// UnmodifiedAttributes.
			jewelnode.Attributes = new string[] { "" };
			if (!JeweledNodes.Contains(jewelnode))
				JeweledNodes.Add(jewelnode);

			App.skilltree.BuildStatsTotals(true);
		}

		public static void TakeJewelOut(SkillNode jewelnode)
		{			
			// Requires ContainJewel to be set. An Empty socket has nothing to undo.
			if(jewelnode.ContainJewel.Name == "Empty")
			{
				return;
			}
			var nodes = NodesInRadius(jewelnode,(int)jewelnode.ContainJewel.Radius,(int)jewelnode.ContainJewel.Radius2);
			// The socket is removed before the loop, so IsNodeInAnyRadius judges each node only by
			// the remaining jewels.
			JeweledNodes.Remove(jewelnode);

			//attributes back to original
			foreach (var node in nodes)
			{
				App.skilltree.SkillNodes[node.ID].InJewelRadius = IsNodeInAnyRadius(node);
				if (node.AffectedByJewelNodes.Contains(jewelnode))
				{
					App.skilltree.SkillNodes[node.ID].Attributes = node.UnmodifiedAttributes.ToArray();
					App.skilltree.SkillNodes[node.ID].AffectedByJewelNodes.Remove(jewelnode);	
				}
			}
			// Read before ContainJewel is reset. Leap jewels feed IsFreeNode, so active-node
			// states are recomputed.
			var wasleap = jewelnode.ContainJewel.IsLeap;
			jewelnode.Attributes = jewelnode.UnmodifiedAttributes.ToArray();
			jewelnode.ContainJewel = Jewel.Empty;
			jewelnode.Name = "Jewel Socket";
			if (wasleap)
			{
				App.skilltree.UpdateActiveNodesStates(true);
			}
		}

		public static List<SkillNode> NodesInRadius( SkillNode centernode, double radius, double radius2 = 0 )
		{		
			// Both radii use the same 0.3835 scale as the two-argument IsNodeInRadius overload, so
			// the two agree on which nodes are covered.
			var outerradius = radius*0.3835;

			double innerradius = radius2*0.3835;
			
			if (centernode.ContainJewel.Name == "Impossible Escape")
			{
				if (centernode.ContainJewel.SubName != "Keystone Not Selected")
				{
					var escapenode = App.skilltree.SkillNodes.Values.FirstOrDefault((p) => p.Name == centernode.ContainJewel.SubName);
					centernode = escapenode;
				}
				else
				{
					// With no keystone chosen, both radii are 0, so only a node at the centre's
					// exact position could match.
					outerradius = 0;
					innerradius = 0;
				}			
			}

			var nodes = App.skilltree.SkillNodes.Values.Where(
				p => {
					return p.IsNodeInRadius(centernode, outerradius, innerradius) && p.IsAscendancy == false;
				}).ToList();
		
			// The centre never appears in its own list.
			nodes.Remove(centernode);
			return nodes;
		}

		public static bool IsNodeInAnyRadius(SkillNode node)
		{
			if (node.IsAscendancy)
			{
				return false;
			}
			foreach(var centernode in JeweledNodes)
			{
				if (centernode == node)
				{
					continue;	
				}
				if (node.IsNodeInRadius(centernode))
				{
					return true;
				}
			}

			return false;
		}
		public static bool IsNodeInRadius(this SkillNode node, SkillNode Center, double Radius, double Radius2 = 0)
		{
			if (node.IsAscendancy)
			{
				return false;
			}

			// Nodes at or inside the inner radius are excluded first, and all boundaries are
			// inclusive. With centre (0,0) and node (3,4), the squared distance is 25, which is
			// inside radius 5 but excluded when Radius2 is 5.
			if (Radius2 > 0)
			{
				if (Math.Pow (node.Position.X - Center.Position.X, 2.0) + Math.Pow (node.Position.Y - Center.Position.Y, 2.0) <= Math.Pow (Radius2, 2.0)) {
					return false;
				}
			}
			if (Math.Pow(node.Position.X - Center.Position.X, 2.0) + Math.Pow(node.Position.Y - Center.Position.Y, 2.0) <= Math.Pow(Radius, 2.0))
			{
				return true;
			}
			return false;
		}

		public static bool IsNodeInRadius (this SkillNode node, SkillNode Center)
		{
			var center = Center;

			// The radius is truncated to int before scaling, like the casts NodesInRadius callers
			// apply.
			var radius = (int)Center.ContainJewel.Radius * 0.3835;
			var radius2 = (int)Center.ContainJewel.Radius2 * 0.3835;

			if (Center.ContainJewel.Name == "Impossible Escape")
			{
				if (Center.ContainJewel.SubName != "Keystone Not Selected")
				{
					var escapenode = App.skilltree.SkillNodes.Values.FirstOrDefault((p) => p.Name == Center.ContainJewel.SubName);
					center = escapenode;
				}
				else
				{
					radius = 0;
					radius2 = 0;
				}			
			}
			return node.IsNodeInRadius(center, radius, radius2);		
		}

		public static void UpdateAllJeweledNodes()
		{
			//TakeOffAllModifiedNodes
			foreach (var jewelednode in JeweledNodes.OrderBy(p=>p.IsActive))
			{
				var jewel = jewelednode.ContainJewel;
				var nodes = NodesInRadius(jewelednode, (int)jewel.Radius, (int)jewel.Radius2).Where(p => p.Size < 4);// do not modify keystone node nor ascendency node				
				foreach (var node in nodes)
				{
					// The first pass resets every covered node except keystones and ascendancy
					// nodes, so the second pass starts from unmodified text.
					App.skilltree.SkillNodes[node.ID].Attributes = node.UnmodifiedAttributes.ToArray();
				}
			}
			//UpdateAllJeweledNodes
			foreach (var jewelednode in JeweledNodes.OrderBy(p=>p.IsActive))
			{
				// Sorting on IsActive processes inactive sockets before active ones.
				UpdateJeweledNode(jewelednode);
			}
			// An active Unnatural Instinct socket is processed once more after all others.
			var unnaturalnode = JeweledNodes.FirstOrDefault(p => p.IsActive && p.ContainJewel.Name == "Unnatural Instinct");
			if (unnaturalnode != null)
			{
				UpdateJeweledNode(unnaturalnode);
			}
		}

		public static void ClearAllJewels()
		{
			// The list is copied because TakeJewelOut removes entries from JeweledNodes.
			foreach (var jewelednode in JeweledNodes.ToList())
			{
				TakeJewelOut(jewelednode);
			}
		}

		public static void InitJewels()
		{
			Jewels.Clear();

			var jewels = JsonConvert.DeserializeObject<List<Jewel>>(DependencyService.Get<IAccessAssets>().ReadAsText("Jewels.json"));

			// Empty is always registered first. Dictionary.Add throws if Jewels.json repeats a
			// name or contains one named Empty.
			Jewels.Add("Empty", Jewel.Empty);	
			foreach(var jewel in jewels)
			{
				Jewels.Add(jewel.Name,jewel);
			}
		}

		public static bool IsFreeNode(this SkillNode node)
		{
			// A node with no neighbours counts as free, as does any node within an active leap
			// jewel's radius.
			if (node.Neighbor.Count == 0)
			{
				return true;
			}
			var leapnodes = JeweledNodes.Where(p => p.ContainJewel.IsLeap && p.IsActive);
			foreach (var leapnode in leapnodes)
			{
				if (node.IsNodeInRadius(leapnode))
				{
					return true;
				}
			}
			return false;
		}

		public static IEnumerable<SkillNode> GetAffectingJewelNodes(this SkillNode node,bool RealDeactivation = true)
		{
			List<SkillNode> affectingnodes = new List<SkillNode>();
			// RealDeactivation true selects active sockets, and false selects sockets not flagged
			// WillDeactivate. The node itself is excluded.
			var jewelednodes = JeweledNodes.Where(p => (RealDeactivation ? p.IsActive: !p.WillDeactivate) && p!=node);
			foreach (var jewelednode in jewelednodes)
			{
				if (node.IsNodeInRadius(jewelednode))
				{
					affectingnodes.Add(jewelednode);
				}
			}
			return affectingnodes;
		}
	}
}
