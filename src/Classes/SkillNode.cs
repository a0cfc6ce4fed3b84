/*
 * Describes one passive-tree node drawn as a bitmap: its text attributes, its position on its
 * group's orbit, its links to other nodes, and its jewel and mastery state. Static tables hold
 * per-orbit constants and tap radii shared by every node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PoEClasses;
using Xamarin.Forms;

namespace POEMate
{
    public class SkillNode : POEBitmap
    {
        public string Name;
        public string[] Attributes;
        public string[] UnmodifiedAttributes;
        public bool InJewelRadius;
        public Jewel ContainJewel;
        public float Arc;
        public bool WillActivate;
        public bool WillDeactivate;
        public bool IsMastery;
        public MasteryEffect[] MasteryEffects{get;set;}
        public int ActiveMasteryEffect;
        public bool IsActive;
        public int GroupSize;
        public int OrbitIndex;
        public Point GroupCenter;
        public Point GroupCenterInitial;
        public Point PositionInitial;
        public HashSet<int> Connections = new HashSet<int>();
        public List<SkillNode> AffectedByJewelNodes = new List<SkillNode>();
        public bool IsSocket;
        public bool IsSearchedFor;
        public string Ascendancy;
        public bool IsAscendancy;
        public bool IsAscendancy2;

        public bool MultipleChoiseNode;
        public bool MultipleChoiseOption;

        public bool AscendancyStart;
        public string AllocatedFrameFile = "";
        public string UnallocatedFrameFile = "";
        public int StartID = -1;
        public List<int> linkID = new List<int>();
        public List<SkillNode> Neighbor = new List<SkillNode>();
        public int Size = 4;
        public ushort[] Indices = new ushort[12];
        public bool IsBlighted;
        public double OrbitAngle;
        public double OrbitRadius;

        public SkillNode(Art2D frame, float TW, float TH) : base(frame, TW, TH)
        {
        }

        public SkillNode():base()
        {
        }


        /// <summary>
        /// Builds a text-only node by splitting Value into one attribute per line, so "a\nb" gives
        /// two attributes and an empty string gives one empty attribute.
        /// </summary>
        public SkillNode(int ID, string Name, string Value){

            this.ID = ID;
            this.Name = Name;
            
            string[] arrayValue = Value.Split('\n');
            Attributes = new string[arrayValue.Length];

            for (int i = 0; i < arrayValue.Length; i++){
                Attributes[i] = arrayValue[i];
            }
        }

        public bool IsMasteryConnected{
            get{
                // True when at least one neighbour has Size 2 and is active.
                int count = Neighbor.Count(p => p.Size == 2 && p.IsActive==true);
                return count > 0;
            }
        }

        public bool IsAffectedByJewel(string Jewel)
        {
            // Every node in AffectedByJewelNodes needs a ContainJewel, because its Name is read
            // without a null check.
            return AffectedByJewelNodes.Any(p => p.ContainJewel.Name.StartsWith(Jewel) == true);
        }

        /// <summary>
        /// Number of node positions on each orbit, indexed by orbit from 0 to 6.
        /// </summary>
        public static float[] skillsPerOrbit = new float[7] { 1.0f, 6.0f, 16.0f, 16.0f, 40.0f, 72.0f, 72.0f };
        public static float[] OrbitRadiusMultiplier = new float[7] {
            0, 1, 2, 4, 6, 8, 10
        };



        public static float[] NodeTapRadius = new float[5] { 0.0f, 35f, 35f, 45f, 100f };
        public static float BaseRadius = 85f;
    }
}
