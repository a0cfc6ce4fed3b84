/*
 * Extension methods that upload float arrays into the currently bound GL buffer and draw indexed
 * triangles from ushort arrays, plus two plain field holders for drawing geometry.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using OpenTK.Graphics.ES20;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

namespace POEMate
{
	public static class ArrayToGLExtention
	{
		public static void CreateGLBuffer(this float[] array, BufferTarget target, BufferUsage usage)
		{
			unsafe
			{
				// Size is in bytes: 12 floats give 4 × 12 = 48; an empty array returns before any
				// GL call.
				int _buffersize = (sizeof(float)) * array.Length;
				if (_buffersize == 0) return;
				fixed (float* buffer = array)
				{
					GL.BufferData(target, new IntPtr(_buffersize), new IntPtr(buffer), usage);
				}
			}
		}

		public static void ChangeGLBuffer(this float[] array, BufferTarget target)
		{
			unsafe
			{
				int _buffersize = (sizeof(float)) * array.Length;
				if (_buffersize == 0) return;
				fixed (float* buffer = array)
				{
					// Overwrites from offset 0, so the array must be no larger than the buffer's
					// allocated size.
					GL.BufferSubData(target, new IntPtr(0), new IntPtr(_buffersize), new IntPtr(buffer));
				}
			}
		}

		public static void DrawGLElements(this ushort[] array)
		{
			unsafe
			{
				fixed (ushort* buffer = array)
				{
					// Every three indices form one triangle; the pinned pointer acts as index data
					// only while no element array buffer is bound.
					GL.DrawElements(All.Triangles, array.Length, All.UnsignedShort, new IntPtr(buffer));
				}
			}
		}
	}
	public class DrawMatrix
	{
		public float PositionX = 0;
		public float PositionY = 0;
		public float Height = 0;
		public float Width = 0;
		public float Scale = 1;
	}
	public class ConnectionCoords
	{
		public float X1 = 0;
		public float Y1 = 0;
		public float X2 = 0;
		public float Y2 = 0;
		public float Arc1 = 0;
		public float Arc2 = 0;
		public float R = 0;
		public float Sweep = 0;
		public bool clockwise = false;
	}
}
