/*
 * Builds the quad mesh of a skeleton. A root visual owns the vertex, UV, colour and material
 * buffers. Nested skeletons get a copy through Setup that shares those same arrays and writes into
 * them from its own startVertex. UpdateMesh walks the slots in draw order and writes four vertices
 * per image slot, FinishMesh groups runs of quads that share a material into submesh triangle
 * lists, and UploadMesh then pushes the buffers to the Unity mesh and renderer. The three must run
 * in that order, and the modified flags passed in decide which buffers are rewritten and uploaded.
 */
using System.Collections.Generic;
using UnityEngine;

using WholeFlag = BelmeZa.SkeletonFlag;
using Debug = BelmeZa.Logging.Debug;

using BlendMode = BelmeZa.MovieClipSystem.ShaderBlend;
using ShaderType = BelmeZa.MovieClipSystem.ShaderType;
using ZTest = BelmeZa.MovieClipSystem.ShaderZTest;

namespace BelmeZa {
	internal struct SkeletonVisual {
		#region Variables

		/// <summary>
		/// Accumulated colour and transform of a nested visual, applied to each of its quads in
		/// UpdateMesh; a root visual does not apply them there.
		/// </summary>
		internal ColorTransform color;
		internal Matrix3x2 matrix;

		internal Mesh mesh;
		internal Renderer renderer;

		/// <summary>
		/// Position buffer shared by reference between a root visual and the nested visuals that
		/// Setup copies it into; only a root allocates it.
		/// </summary>
		Vector3[] vertices;

		Vector2[] uvs;
		List<Vector4> colorMultipliers;
		List<Vector4> colorOffsets;

		int[][] triangles;
		/// <summary>
		/// One material per quad, indexed by first vertex / 4; FinishMesh collapses runs of equal
		/// entries into the batches and triangles arrays.
		/// </summary>
		Material[] materials;
		Material[] batches;

		internal ushort shaderId;

		/// <summary>
		/// In a root visual numVertices sizes the buffers; startVertex is where this visual's quads
		/// begin within them.
		/// </summary>
		internal ushort numVertices;
		internal ushort startVertex;

		internal VisualFlag flags;
		internal BlendMode blend;
        internal ShaderType type;
        internal ZTest ztest;

		#endregion

        #region Properties

        bool Get(VisualFlag flag) {
			return (flags & flag) != 0;
		}

		void Set(VisualFlag flag, bool value) {
			if (value)
				flags |= flag;
			else
				flags &= ~flag;
		}

		internal bool isRoot {
			get { return Get(VisualFlag.Root); }
			set { Set(VisualFlag.Root, value); }
		}

		internal bool materialSharing {
			get { return Get(VisualFlag.MaterialSharing); }
			set { Set(VisualFlag.MaterialSharing, value); }
		}

		#endregion

		#region Core Functions

		/// <summary>
		/// Leaves every buffer null, so a root has nothing to write into until UpdateMesh runs with
		/// TransformModified.
		/// </summary>
		internal void Init(Mesh mesh_, Renderer renderer_, bool isRoot_) {
			mesh = mesh_;
			renderer = renderer_;
			isRoot = isRoot_;

			vertices = null;
			uvs = null;
			colorMultipliers = null;
			colorOffsets = null;

			triangles = null;
			materials = null;
			batches = null;

			shaderId = 0;
			startVertex = numVertices = 0;

			ztest = ZTest.Less;
			materialSharing = true;
		}

		internal void Term() {
			mesh = null;
			renderer = null;
			vertices = null;
			uvs = null;
			colorMultipliers = null;
			colorOffsets = null;

			triangles = null;
			materials = null;
			batches = null;
		}

		/// <summary>
		/// Prepares a nested visual from its parent visual and the parent slot that holds it. The
		/// buffer arrays are copied by reference, so this visual writes into the parent's buffers
		/// from startVertex_. Below a non-root parent, the slot's matrix and colour are
		/// concatenated with the parent's, so transforms accumulate down each level of nesting.
		/// </summary>
		internal void Setup(ref SkeletonVisual visual, ref Slot slot, ushort startVertex_) {
            mesh = visual.mesh;
			vertices = visual.vertices;
            uvs = visual.uvs;
			colorMultipliers = visual.colorMultipliers;
			colorOffsets = visual.colorOffsets;
			materials = visual.materials;

			shaderId = visual.shaderId;
			type = visual.type;
			ztest = visual.ztest;
			startVertex = startVertex_;

			blend = slot.blendMode;
			color = slot.color;
			matrix = slot.globalTransformMatrix;
			if (!visual.isRoot) {
				matrix.Concat(ref visual.matrix);
				color.Concat(ref visual.color);
			}
		}

		internal void UpdateMesh(Slot[] slots, ushort[] order, WholeFlag flags) {
			var movieClipSystem = MovieClipSystem.instance;
			var animation = (flags & WholeFlag.TransformModified) != 0;
			// A material change clears the mesh, so its UVs and colours are written again too.
			var region = (flags & (WholeFlag.UVModified | WholeFlag.MaterialModified)) != 0;
			var color = (flags & (WholeFlag.ColorModified | WholeFlag.MaterialModified)) != 0;
			var material = (flags & WholeFlag.MaterialModified) != 0;

			// Only a root reallocates its buffers, and only on a transform change; colour buffers
			// exist only when colour transforms are needed, which also picks the shader type.
			if (animation && isRoot) {
				vertices = new Vector3[numVertices];

				uvs = new Vector2[numVertices];

				if ((flags & WholeFlag.NeedTransformColor) != 0) {
					type = ShaderType.Color;
					colorMultipliers = new List<Vector4>(new Vector4[numVertices]);
					colorOffsets = new List<Vector4>(new Vector4[numVertices]);
				} else {
					type = ShaderType.Basic;
					colorMultipliers = null;
					colorOffsets = null;
				}

				// The material array grows but never shrinks, so FinishMesh reads just the first
				// numVertices / 4 entries.
				var num = numVertices / 4;
				if (materials == null || materials.Length < num)
					materials = new Material[num];
			}

			var vertexIndex = startVertex;
			for (int i=0; i<order.Length; i++) {
				var slotId = order[i];
				// Hidden slots have zero vertices and take no room in the buffers.
				if (slots[slotId].numVertices == 0)
					continue;

				var skeletonId = slots[slotId].skeletonId;
				// A nested skeleton is set up only on transform changes, with the current write
				// position as its start.
				if (skeletonId != MovieClipSkeleton.NULL_ID) {
					if (animation)
						movieClipSystem.SetupChildVisual(skeletonId, ref this, ref slots[slotId], vertexIndex, flags);

				} else {
					Vector2 pivot = slots[slotId].pivot;
					var width = slots[slotId].width;
					var height = slots[slotId].height;
					// The pivot shift below moves the quad so its pivot point, not its corner,
					// sits at the slot's position: with an identity matrix and pivot (10, 20), tx
					// drops by 10 and ty by 20.
					var transform = slots[slotId].globalTransformMatrix;
					var quadColor = slots[slotId].color;

					// Readjust with origin of base slot
					transform.tx -= transform.a * pivot.x + transform.c * pivot.y;
					transform.ty -= transform.b * pivot.x + transform.d * pivot.y;

					BlendMode quadBlend;
					// The root uses each slot's own blend. A nested visual uses the blend of the
					// slot that holds it and applies its accumulated matrix and colour.
					if (isRoot) {
						quadBlend = slots[slotId].blendMode;
                    } else {
						quadBlend = this.blend;
						transform.Concat(ref this.matrix);
						quadColor.Concat(ref this.color);
					}

					if (vertices == null) {
						Debug.LogWarning("Trying to update vertexes on a non-root item");
						continue;
					}

					// Skips a quad whose last vertex would fall past the buffer end.
					if (vertexIndex+3 >= vertices.Length) {
						Debug.LogWarning("Trying to update vertexes outside of the array");
						continue;
					}

					// Corners go in the order origin, +width, +width+height, +height, scaled by
					// 0.01 with y negated. Example: identity matrix, tx = ty = 0, width 64, height
					// 32 gives (0,0), (0.64,0), (0.64,-0.32), (0,-0.32).
					vertices[vertexIndex].x = transform.tx * 0.01f;
					vertices[vertexIndex].y = transform.ty * -0.01f;

					var ax = transform.a * width;
					var ay = transform.b * width;

					vertices[vertexIndex+1].x = (ax + transform.tx) * 0.01f;
					vertices[vertexIndex+1].y = (ay + transform.ty) * -0.01f;

					var bx = transform.c * height;
					var by = transform.d * height;

					vertices[vertexIndex+2].x = (ax + bx + transform.tx) * 0.01f;
					vertices[vertexIndex+2].y = (ay + by + transform.ty) * -0.01f;

					vertices[vertexIndex+3].x = (bx + transform.tx) * 0.01f;
					vertices[vertexIndex+3].y = (by + transform.ty) * -0.01f;

                    if (region) {
						var texRegion = slots[slotId].region;

						// V is flipped because regions count top and bottom down from the
						// texture's top, while UV v grows upward; a region top of 0.25 gives v =
						// 0.75.
						uvs[vertexIndex+0].x = texRegion.left;
                        uvs[vertexIndex+0].y = 1.0f - texRegion.top;

                        uvs[vertexIndex+1].x = texRegion.right;
                        uvs[vertexIndex+1].y = 1.0f - texRegion.top;

                        uvs[vertexIndex+2].x = texRegion.right;
                        uvs[vertexIndex+2].y = 1.0f - texRegion.bottom;

                        uvs[vertexIndex+3].x = texRegion.left;
                        uvs[vertexIndex+3].y = 1.0f - texRegion.bottom;
                    }

					// One colour per quad, copied to all four corners; skipped when the colour
					// buffers were not allocated.
					if (color && !ReferenceEquals(colorOffsets, null)) {
						colorOffsets[vertexIndex] = quadColor.offset;
						colorOffsets[vertexIndex+1] = colorOffsets[vertexIndex];
						colorOffsets[vertexIndex+2] = colorOffsets[vertexIndex];
						colorOffsets[vertexIndex+3] = colorOffsets[vertexIndex];

						colorMultipliers[vertexIndex] = quadColor.multiplier;
						colorMultipliers[vertexIndex+1] = colorMultipliers[vertexIndex];
						colorMultipliers[vertexIndex+2] = colorMultipliers[vertexIndex];
						colorMultipliers[vertexIndex+3] = colorMultipliers[vertexIndex];
                    }

					if (material) {
						if (!Application.isPlaying && (materials[vertexIndex / 4] != null))
							Object.DestroyImmediate(materials[vertexIndex / 4]);

						// Materials are looked up by texture, shader, z-test, shader type and
						// blend, one per quad.
						materials[vertexIndex/4] = movieClipSystem.GetMaterial(slots[slotId].texture, shaderId, ztest, type, quadBlend);
					}
				}

				// Each slot that reaches here moves the write position on by its vertex count.
				vertexIndex += slots[slotId].numVertices;
			}
		}

		/// <summary>
		/// Builds one submesh per run of consecutive quads whose materials are the same reference.
		/// Example: quad materials A, A, B, A give three batches, A with 2 quads, B with 1 and A
		/// with 1, so a material that reappears later starts a new batch and draw order is kept.
		/// </summary>
		internal void FinishMesh() {
			Material lastMaterial = null;
			int batchCount = 0;

			var num = numVertices / 4;
			for (int i=0; i<num; i++) {
				var material = materials[i];
				if (ReferenceEquals(material, lastMaterial))
					continue;

				lastMaterial = material;
				++batchCount;
			}

			// Arrays are reallocated only when the batch count changes; otherwise each batch's
			// index array is reused when its length still fits.
			if (triangles == null || (triangles.Length != batchCount)) {
				triangles = new int[batchCount][];
				batches = new Material[batchCount];
			}

			int batch = 0;
			for (int i=0, firstVertex=0; i<num;) {
				var material = materials[i];
				var count = 0;
				// The first comparison always matches, so each batch holds at least one quad; the
				// break stops at the end of the array.
				while (ReferenceEquals(material, materials[i])) {
					count++;
					++i;
					if (i == num)
						break;
				}

				int[] trianglesBatch;
				var length = count * 6;
				if (triangles[batch] == null || triangles[batch].Length != length)
					trianglesBatch = triangles[batch] = new int[length];
				else
					trianglesBatch = triangles[batch];

				// Quad k uses vertices 4k to 4k+3 as triangles (0,1,2) and (0,2,3); counting
				// starts at 0, so the indices cover the whole buffer from its first vertex.
				int t=0;
				while (count-- > 0) {
					trianglesBatch[t]   = firstVertex;
					trianglesBatch[t+1] = firstVertex+1;
					trianglesBatch[t+2] = firstVertex+2;

					trianglesBatch[t+3] = firstVertex;
					trianglesBatch[t+4] = firstVertex+2;
					trianglesBatch[t+5] = firstVertex+3;

					t += 6;
					firstVertex += 4;
				}

				batches[batch] = material;
				++batch;
			}
		}

        /// <summary>
        /// Call after FinishMesh. Clearing on a material change resets the submesh layout before
        /// the vertices are reassigned, so a changed vertex count does not conflict with the old
        /// indices. The UVs and colours that the clear drops are then assigned again.
        /// </summary>
        internal void UploadMesh(ref WholeFlag flags) {
			if ((flags & WholeFlag.MaterialModified) != 0)
				mesh.Clear();

            // Vertices are uploaded on every call.
            mesh.vertices = vertices;

            if ((flags & (WholeFlag.UVModified | WholeFlag.MaterialModified)) != 0)
                mesh.uv = uvs;

            // Colour data goes to UV channel 3 for multipliers and channel 2 for offsets, only
            // when colour transforms are needed.
            if ((flags & (WholeFlag.ColorModified | WholeFlag.MaterialModified)) != 0  && ((flags & WholeFlag.NeedTransformColor) != 0)) {
                mesh.SetUVs(3, colorMultipliers);
                mesh.SetUVs(2, colorOffsets);
            }

            if ((flags & WholeFlag.MaterialModified) != 0) {
				// Renderer materials and submesh count come from FinishMesh, one per batch.
				renderer.sharedMaterials = batches;
				mesh.subMeshCount = triangles.Length;
                for (int i=0; i<triangles.Length; i++)
                    mesh.SetTriangles(triangles[i], i);
            }

            if ((flags & WholeFlag.GeometryModified) != 0)
                mesh.RecalculateBounds();

            // Clears the handled change flags in the caller's value; other bits are left as they
            // are.
            flags &= ~(WholeFlag.TransformModified | WholeFlag.UVModified | WholeFlag.MaterialModified | WholeFlag.ColorModified);
        }

		#endregion
	}
}
