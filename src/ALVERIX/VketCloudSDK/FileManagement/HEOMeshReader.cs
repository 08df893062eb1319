/*
 * Builds Unity meshes from either a count-prefixed binary stream or glTF-style VRM data, and
 * records each mesh's material indices in submesh order. Every read method replaces both the mesh
 * list and the mesh-to-materials map, so GetMesh and GetMaterialList reflect only the most recent
 * read. The JSON-based ReadVRM first has TryCreateMeshData merge the vertex data of all primitives
 * into one shared vertex buffer, recording where each POSITION accessor starts. It then adds that
 * start offset to the primitive's indices and blend-shape deltas. Dispose destroys the meshes
 * currently held in the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
	[Serializable]
	public class HEOMeshReader : IDisposable
	{
		public List<Mesh> Meshes => _meshes;

		/// <summary>
		/// Marked for Unity serialization; the material map below is not.
		/// </summary>
		[SerializeField]
		private List<Mesh> _meshes = new List<Mesh>();
		/// <summary>
		/// Keyed by Mesh instance; each value lists material indices in submesh order.
		/// </summary>
		private Dictionary<Mesh, List<int>> _mesh2Materials;
		/// <summary>
		/// Passed only to BinaryHelper.ReadMesh in the binary path.
		/// </summary>
		private readonly HEOObjectPreviewType _type;
		
		public HEOMeshReader(HEOObjectPreviewType type)
		{
			_type = type;
		}

		public void Read(BinaryReader reader)
		{
			_meshes = new List<Mesh>();
			_mesh2Materials = new Dictionary<Mesh, List<int>>();
			// The stream starts with an Int32 mesh count. A mesh that throws is logged and left
			// out, so later meshes shift down: if mesh 1 of 3 fails, GetMesh(1) returns the third
			// mesh.
			int meshCount = reader.ReadInt32();
			for (int i = 0; i < meshCount; i++) {
				try {
					List<int> materials;
					Mesh mesh = BinaryHelper.ReadMesh(reader, out materials, _type);
					_mesh2Materials.Add(mesh, materials);
					_meshes.Add(mesh);
				} catch (ArgumentException arg) {
					Debug.LogError($"Error Index:{i}, {arg}");
				} catch (Exception e) {
					Debug.LogError(e);
				}
			}
		}
		
		/// <summary>
		/// Vertex attributes come only from the first primitive. Later primitives add just their
		/// indices and material, so all primitives are assumed to share one vertex buffer and no
		/// index offset is applied.
		/// </summary>
		public void ReadVRM(VRMChunk chunk, VRMParserCore core)
		{
			_meshes = new List<Mesh>();
			_mesh2Materials = new Dictionary<Mesh, List<int>>();

			foreach (var meshChunk in chunk.meshes)
			{
				var mesh = new Mesh { name = meshChunk.name };
				_meshes.Add(mesh);
				bool read = false;
				int index = 0;
				var materialIndexs = new List<int>();
				// Set before SetIndices so that each primitive fills its own submesh slot.
				mesh.subMeshCount = meshChunk.primitives.Count;
				foreach (var primitiveChunk in meshChunk.primitives)
				{
					if (!read)
					{
						read = true;
						var attribute = primitiveChunk.attributes;
						int POSITION = attribute.POSITION;
						int NORMAL = attribute.NORMAL;
						int JOINTS_0 = attribute.JOINTS_0;
						int WEIGHTS_0 = attribute.WEIGHTS_0;
					
						var positionBytes = BinaryHelper.GetBytesByAccessors(core, POSITION);
						var normalBytes = BinaryHelper.GetBytesByAccessors(core, NORMAL);
						var weightsBytes = BinaryHelper.GetBytesByAccessors(core, WEIGHTS_0);
						var jointsBytes = BinaryHelper.GetBytesByAccessors(core, JOINTS_0, out var _, out var jointsType);
						
						var positions = BinaryHelper.ToVector3List(positionBytes);
						var normals = BinaryHelper.ToVector3List(normalBytes);
						var weights = BinaryHelper.ToVector4List(weightsBytes);
						var joints = GetJoint(jointsBytes, jointsType);
					
						// 16-bit indices reach at most 65535, so 70000 positions switch the mesh
						// to UInt32. This must be set before any SetIndices call.
						mesh.indexFormat = positions.Count > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
						mesh.SetVertices(positions);
						mesh.SetNormals(normals);
						// Joints and weights are read unconditionally here, unlike the JSON path,
						// which checks for JOINTS_0.
						mesh.boneWeights = ReadWeights(joints, weights).ToArray();
					
						if (attribute.TEXCOORD_0 != -1)
						{
							var uVBytes = BinaryHelper.GetBytesByAccessors(core, attribute.TEXCOORD_0);
							var uvs = BinaryHelper.ToUVList(uVBytes);
							mesh.SetUVs(0, uvs);
						}
						if (attribute.TEXCOORD_1 != -1)
						{
							var uVBytes = BinaryHelper.GetBytesByAccessors(core, attribute.TEXCOORD_1);
							var uvs = BinaryHelper.ToUVList(uVBytes);
							mesh.SetUVs(1, uvs);
						}
						
						mesh.RecalculateBounds();
					}
				
					// Reversing each triangle changes the winding order, turning (0,1,2) into
					// (2,1,0).
					var indicesList = GetIndices(core, primitiveChunk.indices, 0);
					indicesList = InversTriangle(indicesList);
					mesh.SetIndices(indicesList, MeshTopology.Triangles, index);
					index += 1;
					materialIndexs.Add(primitiveChunk.material);
				}
				mesh.RecalculateTangents();
				_mesh2Materials.Add(mesh, materialIndexs);
			}
		}

		public void ReadVRM(VRMParserCore core)
		{
			_meshes = new List<Mesh>();
			_mesh2Materials = new Dictionary<Mesh, List<int>>();
			var jsonChunk = core.GetJSONChunk();
			var meshes = jsonChunk.GetProperty("meshes") as JArray;
			foreach (var meshChunk in meshes)
			{
				var mesh = new Mesh { name = meshChunk["name"]?.Value<string>() };
				_meshes.Add(mesh);
				var primitives = meshChunk["primitives"] as JArray;
				int index = 0;
				var materialIndexs = new List<int>();
				// A mesh without primitives stays in _meshes but gets no entry in the material
				// map.
				if(!TryCreateMeshData(core, mesh, primitives, out Dictionary<int ,int> pos2Offset)) continue;
				mesh.subMeshCount = primitives.Count;
				// Blend shapes are gathered across all primitives and added once per name after
				// the loop.
				var blendShapes = new Dictionary<string, Vector3[][]>();
				foreach (var primitiveChunk in primitives)
				{
					var attributes = primitiveChunk["attributes"];
					int offset = 0;
					if(attributes != null)
					{
						int POSITION = attributes["POSITION"].Value<int>();
						// Every primitive with attributes has its POSITION accessor registered by
						// TryCreateMeshData, so the lookup normally hits. The offset stays 0 when
						// the primitive has no attributes.
						if (pos2Offset.ContainsKey(POSITION))
						{
							offset = pos2Offset[POSITION];
						}
					}

					// Every primitive adds its deltas at its own vertices to the blend shapes of
					// the same name, so each name is added once per mesh.
					ReadBlendShape(core, mesh, primitiveChunk, offset, blendShapes);

					int indices = primitiveChunk["indices"].Value<int>();
					
					var indicesList = GetIndices(core, indices, offset);
					indicesList = InversTriangle(indicesList);
					mesh.SetIndices(indicesList, MeshTopology.Triangles, index);
					index += 1;
					// The material is optional. Primitives without one add nothing, so this list
					// can be shorter than subMeshCount.
					var materialIndex = primitiveChunk["material"]?.Value<int>();
					if (materialIndex != null) materialIndexs.Add(materialIndex.Value);
				}
				foreach (var blendShape in blendShapes)
				{
					// One frame per shape at full weight 100, using the merged position, normal
					// and tangent deltas.
					mesh.AddBlendShapeFrame(blendShape.Key, 100, blendShape.Value[0], blendShape.Value[1], blendShape.Value[2]);
				}
				mesh.RecalculateTangents();
				mesh.RecalculateBounds();
				_mesh2Materials.Add(mesh, materialIndexs);
			}
		}

		/// <summary>
		/// Concatenates the vertex data of primitives whose POSITION accessor has not been seen
		/// yet. Example: A (POSITION 3, 100 vertices), B (POSITION 3) and C (POSITION 7, 50
		/// vertices) give pos2Offset {3:0, 7:100} and 150 vertices, with B reusing A's range.
		/// </summary>
		private bool TryCreateMeshData(VRMParserCore core, Mesh mesh, JArray primitives, out Dictionary<int, int> pos2Offset)
		{
			pos2Offset = new Dictionary<int, int>();
			if (primitives == null || primitives.Count == 0) return false;
			List<Vector3> positions = new List<Vector3>();
			List<Vector3> normals = new List<Vector3>();
			List<Color> colors = new List<Color>();
			List<BoneWeight> boneWeights = new List<BoneWeight>();
			List<Vector2>[] uvs = new List<Vector2>[8];
			int offset = 0;
			foreach (var primitive in primitives)
			{
				// The typed chunk supplies the fixed attribute indices, while the raw token is
				// kept for the TEXCOORD_n lookups below.
				var primitiveChunk = JsonConvert.DeserializeObject<PrimitiveChunk>(primitive.ToString());
				if(primitiveChunk.attributes == null) continue;
				var attributes = primitive["attributes"];
				var attribute = primitiveChunk.attributes;
				if (pos2Offset.ContainsKey(attribute.POSITION))
				{
					continue;
				}
				int POSITION = attribute.POSITION;
				int NORMAL = attribute.NORMAL;
				int COLOR_0 = attribute.COLOR_0;
					
				var pos = BinaryHelper.ToVector3List(BinaryHelper.GetBytesByAccessors(core, POSITION));
				var nor = BinaryHelper.ToVector3List(BinaryHelper.GetBytesByAccessors(core, NORMAL));

				positions.AddRange(pos);
				normals.AddRange(nor);

				pos2Offset.Add(POSITION, offset);
				offset += pos.Count;
				
				// Primitives without COLOR_0 are padded with white, so color offsets line up with
				// position offsets.
				if (COLOR_0 != -1)
				{
					var color = BinaryHelper.ToColors(BinaryHelper.GetBytesByAccessors(core, COLOR_0, out var colorShape, out var colorType), colorType, colorShape);
					colors.AddRange(color);
				}
				else
				{
					for (int i = 0; i < pos.Count; i++)
					{
						colors.Add(Color.white);
					}
				}

				// Weights are read only when JOINTS_0 exists, so the boneWeights array can be
				// shorter than the position list.
				if (attribute.JOINTS_0 != -1)
				{
					var weight = BinaryHelper.ToVector4List(BinaryHelper.GetBytesByAccessors(core, attribute.WEIGHTS_0));
					var joint = GetJoint(BinaryHelper.GetBytesByAccessors(core, attribute.JOINTS_0, out var _, out var type), type);
					boneWeights.AddRange(ReadWeights(joint, weight));
				}
				
				// Scanning stops at the first missing TEXCOORD_i, and an index of -1 skips that
				// channel.
				for (int i = 0; i < 8; i++)
				{
					var v = attributes[$"TEXCOORD_{i}"];
					if(v == null) break;
					int index = v.Value<int>();
					if(index == -1) continue;
					var uVBytes = BinaryHelper.GetBytesByAccessors(core, index);
					var uv = BinaryHelper.ToUVList(uVBytes);
					uvs[i] ??= new List<Vector2>();
					uvs[i].AddRange(uv);
				}
			}

			mesh.indexFormat = positions.Count > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
			mesh.SetVertices(positions);
			mesh.SetNormals(normals);
			mesh.SetColors(colors);
			mesh.boneWeights = boneWeights.ToArray();
			// Only UV channels that received data are assigned.
			for (int i = 0; i < 8; i++)
			{
				if(uvs[i] == null) continue;
				mesh.SetUVs(i, uvs[i]);
			}

			return true;
		}

		/// <summary>
		/// Reads a single primitive's attributes straight into the mesh, without merging or
		/// offsets. Each SetVertices or SetUVs call replaces what an earlier call wrote.
		/// </summary>
		private void ReadAttribute(VRMParserCore core, Mesh mesh, JToken primitive)
		{
			var attributes = primitive["attributes"];
			var attribute = JsonConvert.DeserializeObject<AttributeChunk>(attributes.ToString());
			
			int POSITION = attribute.POSITION;
			int NORMAL = attribute.NORMAL;
			
			var positionBytes = BinaryHelper.GetBytesByAccessors(core, POSITION);
			var normalBytes = BinaryHelper.GetBytesByAccessors(core, NORMAL);

			var positions = BinaryHelper.ToVector3List(positionBytes);
			var normals = BinaryHelper.ToVector3List(normalBytes);

			mesh.indexFormat = positions.Count > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
			mesh.SetVertices(positions);
			mesh.SetNormals(normals);
			
			if (attribute.JOINTS_0 != -1)
			{
				int WEIGHTS_0 = attribute.WEIGHTS_0;
				int JOINTS_0 = attribute.JOINTS_0;

				var weightsBytes = BinaryHelper.GetBytesByAccessors(core, WEIGHTS_0);
				var jointsBytes = BinaryHelper.GetBytesByAccessors(core, JOINTS_0, out var _, out var type);
			
				var weights = BinaryHelper.ToVector4List(weightsBytes);
				var joints = GetJoint(jointsBytes, type);
			
				mesh.boneWeights = ReadWeights(joints, weights).ToArray();
			}
			
			for (int i = 0; i < 8 ; i++)
			{
				var v = attributes[$"TEXCOORD_{i}"];
				if(v == null)return;
				int index = v.Value<int>();
				if(index == -1) continue;
				var uVBytes = BinaryHelper.GetBytesByAccessors(core, index);
				var uvs = BinaryHelper.ToUVList(uVBytes);
				mesh.SetUVs(i, uvs);
			}
		}

		/// <summary>
		/// glTF JOINTS_0 may be stored as bytes or ushorts. Both are widened to Vector4UShort, and
		/// any other type throws.
		/// </summary>
		private List<Vector4UShort> GetJoint(byte[] bytes, WebComponentType componentType)
		{
			if(componentType == WebComponentType.UnsignedShort) return BinaryHelper.ToVector4UShort(bytes);
			if(componentType == WebComponentType.UnsignedByte) return BinaryHelper.ToVector4UByte(bytes);
			throw new Exception($"Invalid componentType:{componentType}");
		}

		/// <summary>
		/// Shapes are read only when targets and extras.targetNames both exist and have the same
		/// length; otherwise the primitive adds none.
		/// </summary>
		private void ReadBlendShape(VRMParserCore core, Mesh mesh, JToken primitive, int offset, Dictionary<string, Vector3[][]> blendShapes)
		{
			if(primitive["targets"] == null) return;
			if(primitive["extras"] == null)return;
			if(primitive["extras"]["targetNames"] == null) return;

			var targetDatas = primitive["targets"].ToObject<MeshChunk.Primitives.TargetData[]>();
			var targetNames = primitive["extras"]["targetNames"].ToObject<string[]>();

			if(targetNames.Length != targetDatas.Length)return;

			for (var index = 0; index < targetNames.Length; index++)
			{
				var targetName = targetNames[index];
				
				var targetData = targetDatas[index];
				var positions = BinaryHelper.ToVector3List(BinaryHelper.GetBytesByAccessors(core, targetData.POSITION));
				var normals = targetData.NORMAL == -1 ? new List<Vector3>() : BinaryHelper.ToVector3List(BinaryHelper.GetBytesByAccessors(core, targetData.NORMAL));
				// Position, normal and tangent deltas over the whole merged vertex buffer. Tangent
				// deltas stay zero; only position and normal deltas are applied.
				if (!blendShapes.TryGetValue(targetName, out var deltas))
				{
					// The delta arrays span the whole merged vertex count, so several primitives
					// can write their own ranges into the same shape.
					deltas = new[] { new Vector3[mesh.vertexCount], new Vector3[mesh.vertexCount], new Vector3[mesh.vertexCount] };
					blendShapes.Add(targetName, deltas);
				}
				// Copies into the range starting at this primitive's vertex offset, leaving the
				// other vertices at zero delta.
				positions.CopyTo(deltas[0], offset);
				normals.CopyTo(deltas[1], offset);
			}
		}

		/// <summary>
		/// Adds offset so that local indices point into the merged buffer; with offset 100, index 5
		/// becomes 105. Only ushort and uint index types are accepted.
		/// </summary>
		private List<int> GetIndices(VRMParserCore core, int indices, int offset)
		{
			var accessor = BinaryHelper.GetAccessor(core, indices);
			var indexBytes = BinaryHelper.GetBytesByAccessors(core, accessor , out string _, out var type);
			if (type == WebComponentType.UnsignedShort)
			{
				var indicesList = BinaryHelper.ToUInt16List(indexBytes);
				return indicesList.Select(x => x + offset).ToList();
			}
			if (type == WebComponentType.UnsignedInt)
			{
				var indicesList = BinaryHelper.ToUInt32List(indexBytes);
				return indicesList.Select(x => x + offset).ToList();
			}
			throw new Exception($"Invalid indices type:{type}");
		}

		/// <summary>
		/// Walks the list in steps of three and swaps the first and last vertex of each triangle.
		/// </summary>
		private static List<int> InversTriangle(List<int> triangles)
		{
			List<int> invTriangles = new List<int>();
			for (var index = 0; index < triangles.Count; index += 3)
			{
				invTriangles.Add(triangles[index + 2]);
				invTriangles.Add(triangles[index + 1]);
				invTriangles.Add(triangles[index]);
			}
			return invTriangles;
		}

		/// <summary>
		/// DestroyImmediate is used because the meshes are created at runtime and not as assets.
		/// </summary>
		public void Dispose()
		{
			if (_meshes != null)
			{
				foreach (Mesh mesh in _meshes)
				{
					UnityEngine.Object.DestroyImmediate(mesh);
				}
			}
		}
		
		/// <summary>
		/// Produces one BoneWeight per joint entry and pairs it with the weight at the same
		/// position. The joint count sets the length, so weights needs at least as many entries.
		/// </summary>
		public List<BoneWeight> ReadWeights(List<Vector4UShort> joints, List<Vector4> weights)
		{
			int count = joints.Count;
			var boneWeights = new List<BoneWeight> ();
			for (int i = 0; i < count; i++)
			{
				Vector4UShort joint = joints [i];
				Vector4 weight = weights [i];
				var boneWeight = new BoneWeight
				{
					boneIndex0 = joint.x,
					boneIndex1 = joint.y,
					boneIndex2 = joint.z,
					boneIndex3 = joint.w,

					weight0 = weight.x,
					weight1 = weight.y,
					weight2 = weight.z,
					weight3 = weight.w,
				};
				boneWeights.Add(boneWeight);
			}
			return boneWeights;
		}

		public Mesh GetMesh(int meshIndex)
		{
			return _meshes[meshIndex];
		}

		/// <summary>
		/// Looks up the mesh at the given position, then its material indices in submesh order.
		/// </summary>
		public IEnumerable<int> GetMaterialList(int meshIndex)
		{
			return _mesh2Materials[_meshes[meshIndex]];
		}
	}
}
