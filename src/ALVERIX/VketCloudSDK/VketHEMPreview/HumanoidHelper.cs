/*
 * Bakes a clip that animates bone transforms into a humanoid muscle clip for a given avatar.
 * Convert copies the target object and steps through the source clip one frame at a time. At each
 * time, SetTransformFromCurves poses the copy's bones from the clip's position, rotation and scale
 * curves, with GetTransform finding or creating the bone at each binding path. A HumanPoseHandler
 * then reads the resulting pose as muscle values plus body position and rotation, and these become
 * keys of new curves on the returned clip. The copy is destroyed once Convert ends, whether it
 * returns or throws.
 */
using System;
using UnityEditor;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.VketHEMPreview
{
	public static class HumanoidHelper
	{
		/// <summary>
		/// 汎用的なアニメーションクリップを、Humanoid 専用のアニメーションクリップに変換する
		/// </summary>
		/// <param name="targetGo">変換先のゲームオブジェクト (Humanoidであることが必要)</param>
		/// <param name="srcClip">変換元のアニメーションクリップ (汎用的なアニメーションを含むことが必要)</param>
		/// <returns>変換後のアニメーションクリップ</returns>
		public static AnimationClip Convert(GameObject targetGo, AnimationClip srcClip)
		{
			// Both a missing Animator and an Animator without an Avatar end here with an
			// exception, before any copy is created, because the pose handler below needs the
			// Avatar.
			var animator = targetGo.GetComponent<Animator>();
			var avatar = animator ? animator.avatar : null;
			if (avatar == null) throw new Exception("TargetGo must have an Animator component with an Avatar");

			// Sampling poses this copy rather than targetGo, so the caller's object keeps its
			// transforms; the finally block destroys the copy on return and on throw alike.
			var instance = UnityEngine.Object.Instantiate(targetGo);
			var dstClip = new AnimationClip()
			{
				name = srcClip.name ?? "",
				frameRate = srcClip.frameRate,
				legacy = false
			};

			try
			{
				// The handler reads poses from the copy's hierarchy through the avatar's bone
				// mapping and is disposed when the try block is left.
				using var humanPoseHandler = new HumanPoseHandler(avatar, instance.transform);

				var bindings = AnimationUtility.GetCurveBindings(srcClip);
				var curves = new System.Collections.Generic.Dictionary<EditorCurveBinding, AnimationCurve>();

				foreach (var binding in bindings)
				{
					var curve = AnimationUtility.GetEditorCurve(srcClip, binding);
					curves[binding] = curve;
				}

				float duration = srcClip.length;
				float sampleRate = srcClip.frameRate;
				// Samples run from index 0 through numSamples inclusive. A 1 s clip at 30 fps
				// gives numSamples 30, so there are 31 keys at 0, 1/30 … 1.0 s. A 1.01 s clip
				// gives ceil(30.3) = 31, so the last key lands at about 1.033 s, past the clip's
				// end.
				int numSamples = Mathf.CeilToInt(duration * sampleRate);
				int humanTraitMuscleCount = HumanTrait.MuscleCount;
				
				var clipCurve = new AnimationCurve[humanTraitMuscleCount];
				for (int i = 0; i < humanTraitMuscleCount; ++i)
				{
					clipCurve[i] = new AnimationCurve();
				}

				// ルート
				var rootTPosX = new AnimationCurve();
				var rootTPosY = new AnimationCurve();
				var rootTPosZ = new AnimationCurve();
				var rootQRotX = new AnimationCurve();
				var rootQRotY = new AnimationCurve();
				var rootQRotZ = new AnimationCurve();
				var rootQRotW = new AnimationCurve();

				for (int sampleIndex = 0; sampleIndex <= numSamples; ++sampleIndex)
				{
					// サンプル用の時間
					float time = sampleIndex / sampleRate;

					// アニメーションフレーム用アバター変換を更新
					SetTransformFromCurves(instance.transform, curves, time);

					// スナップショットから抽出したポーズ
					HumanPose pose = default;
					// The pose is read after this sample's transforms are set. A bone with no
					// curve keeps whatever value it already had on the copy.
					humanPoseHandler.GetHumanPose(ref pose);

					// ポーズを保存するために必要なものを提供
					for (var muscleIndex = 0; muscleIndex < humanTraitMuscleCount; ++muscleIndex)
					{
						clipCurve[muscleIndex].AddKey(time, pose.muscles[muscleIndex]);
					}

					rootTPosX.AddKey(time, pose.bodyPosition.x);
					rootTPosY.AddKey(time, pose.bodyPosition.y);
					rootTPosZ.AddKey(time, pose.bodyPosition.z);
					rootQRotX.AddKey(time, pose.bodyRotation.x);
					rootQRotY.AddKey(time, pose.bodyRotation.y);
					rootQRotZ.AddKey(time, pose.bodyRotation.z);
					rootQRotW.AddKey(time, pose.bodyRotation.w);
				}

				// アニメーションクリップにカーブを入れる
				var muscleCurveRelativePath = "";
				for (var muscleIndex = 0; muscleIndex < humanTraitMuscleCount; ++muscleIndex)
				{
					// Names without a finger prefix, such as "Spine Front-Back", pass through
					// unchanged. Only the left and right finger prefixes are rewritten, so "Right
					// Index 2 Stretched" becomes "RightHand.Index.2 Stretched".
					var muscleName = HumanTrait.MuscleName[muscleIndex];
					// Finger muscles are named "Left Thumb 1 Stretched", but a clip animates them as
					// "LeftHand.Thumb.1 Stretched".
					foreach (var finger in new[] { "Thumb", "Index", "Middle", "Ring", "Little" })
						muscleName = muscleName.Replace($"Left {finger} ", $"LeftHand.{finger}.").Replace($"Right {finger} ", $"RightHand.{finger}.");
					// An empty path with type Animator binds the curve to the Animator on the
					// clip's root, which is where humanoid muscle curves live.
					var binding = EditorCurveBinding.FloatCurve(
						muscleCurveRelativePath, typeof(Animator), muscleName
					);
					AnimationUtility.SetEditorCurve(dstClip, binding, clipCurve[muscleIndex]);
				}

				// Each pose's body position and rotation become the RootT and RootQ curves of the
				// humanoid clip.
				AnimationUtility.SetEditorCurve(dstClip, EditorCurveBinding.FloatCurve("", typeof(Animator), "RootT.x"), rootTPosX);
				AnimationUtility.SetEditorCurve(dstClip, EditorCurveBinding.FloatCurve("", typeof(Animator), "RootT.y"), rootTPosY);
				AnimationUtility.SetEditorCurve(dstClip, EditorCurveBinding.FloatCurve("", typeof(Animator), "RootT.z"), rootTPosZ);
				AnimationUtility.SetEditorCurve(dstClip, EditorCurveBinding.FloatCurve("", typeof(Animator), "RootQ.x"), rootQRotX);
				AnimationUtility.SetEditorCurve(dstClip, EditorCurveBinding.FloatCurve("", typeof(Animator), "RootQ.y"), rootQRotY);
				AnimationUtility.SetEditorCurve(dstClip, EditorCurveBinding.FloatCurve("", typeof(Animator), "RootQ.z"), rootQRotZ);
				AnimationUtility.SetEditorCurve(dstClip, EditorCurveBinding.FloatCurve("", typeof(Animator), "RootQ.w"), rootQRotW);

				return dstClip;

			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(instance);
			}

		}

		/// <summary>
		/// Reads one component per curve; a rotation is assigned only once all four of its curves
		/// have been read, since the transform normalizes each rotation it is given.
		/// </summary>
		private static void SetTransformFromCurves(
			Transform root,
			System.Collections.Generic.Dictionary<EditorCurveBinding, AnimationCurve> curves,
			float time)
		{
			// Pending rotations are keyed by transform, so the x, y, z and w curves of one bone
			// fill the same quaternion in whatever order the dictionary yields them.
			var rotations = new System.Collections.Generic.Dictionary<Transform, Quaternion>();
			foreach (var kv in curves)
			{
				var binding = kv.Key;
				var curve = kv.Value;

				// A curve without keys is skipped, so its property keeps its current value.
				if (curve.length == 0)
					continue;

				// Properties that match none of the three prefixes below, such as blend-shape or
				// material curves, are ignored.
				var propertyName = binding.propertyName;
				var path = binding.path;

				var transform = GetTransform(root, path);
				var value = curve.Evaluate(time);

				// プロパティ名に基づいてTransformを更新
				// Localpositionから開始
				if (propertyName.StartsWith("m_LocalPosition"))
				{
					// Each component curve changes one axis and writes the vector back. The other
					// axes keep their current values, which may come from an earlier curve in this
					// same pass.
					var localPos = transform.localPosition;
					if (propertyName.EndsWith(".x"))
						localPos.x = value;
					else if (propertyName.EndsWith(".y"))
						localPos.y = value;
					else if (propertyName.EndsWith(".z"))
						localPos.z = value;
					transform.localPosition = localPos;
				}
				// LocalRotation
				else if (propertyName.StartsWith("m_LocalRotation"))
				{
					// Starts from the pending quaternion when an earlier curve touched this bone
					// in this pass, otherwise from the bone's current rotation.
					var localRot = rotations.TryGetValue(transform, out var pending) ? pending : transform.localRotation;
					if (propertyName.EndsWith(".x"))
						localRot.x = value;
					else if (propertyName.EndsWith(".y"))
						localRot.y = value;
					else if (propertyName.EndsWith(".z"))
						localRot.z = value;
					else if (propertyName.EndsWith(".w"))
						localRot.w = value;
					rotations[transform] = localRot;
				}
				// LocalScale
				else if (propertyName.StartsWith("m_LocalScale"))
				{
					var localScale = transform.localScale;
					if (propertyName.EndsWith(".x"))
						localScale.x = value;
					else if (propertyName.EndsWith(".y"))
						localScale.y = value;
					else if (propertyName.EndsWith(".z"))
						localScale.z = value;
					transform.localScale = localScale;
				}
			}
			foreach (var kv in rotations) kv.Key.localRotation = kv.Value;
		}

		private static Transform GetTransform(Transform root, string path)
		{
			var pathArray = path.Split(new[] { '/' }, StringSplitOptions.None);
			var current = root;
			foreach (var name in pathArray)
			{
				Transform next = current.Find(name);
				if (next == null)
				{
					// A missing step is created as an empty child, so later samples find it.
					// Because it sits under the copy, it is destroyed along with the copy.
					next = new GameObject(name).transform;
					next.SetParent(current);
				}
				current = next;
			}
			return current;
		}
	}
}
