/*
 * Builds a copy of an animation clip with a key on every frame, saves it as an asset in an
 * "allframe" folder beside the source, and swaps clips inside a legacy Animation component.
 * ReplotAllFrame resamples each curve binding of the source through EvaluateAllFrame and writes
 * the result as a legacy clip. ReplaceAnimationClip puts one clip in place of a same-named clip in
 * the Animation's list, and CorrectAnimationClipIndex then moves the new clip back to the old
 * position.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public static class AnimationClipProcessor
    {
        /// <summary>
        /// ExportHEMContext.Cleanup deletes a folder of the same name, so the two values have to
        /// stay equal.
        /// </summary>
        private static readonly string s_replottedClipDirectoryName = "allframe";

        /// <summary>
        /// srcClipのキーフレーム補間点を毎フレーム決め打ちで再打刻する
        /// </summary>
        /// <param name="srcClip"></param>
        public static AnimationClip ReplotAllFrame(AnimationClip srcClip)
        {
            EditorCurveBinding[] bindings = AnimationUtility.GetCurveBindings(srcClip);

            // Marked legacy so an Animation component can play it, and given the source frame rate
            // so EvaluateAllFrame's frame times line up with it.
            var newClip = new AnimationClip
            {
                legacy = true,
                frameRate = srcClip.frameRate,
            };

            for (int i = 0; i < bindings.Length; i++)
            {
                var orgCurve = AnimationUtility.GetEditorCurve(srcClip, bindings[i]);
                var newCurve = EvaluateAllFrame(orgCurve, srcClip);
                newClip.SetCurve(bindings[i].path, bindings[i].type, bindings[i].propertyName, newCurve);
            }

            // Assetパスを取得
            string orgPath = AssetDatabase.GetAssetPath(srcClip);

            // Assetパスからディレクトリパスを取得
            string dirPath = HEMExportPathUtils.GetDirectoryPathWithAlternativeSeparator(orgPath);

            // Assetディレクトリパスからサブディレクトリパスを生成
            var savePath = dirPath + "/" + s_replottedClipDirectoryName;

            // サブディレクトリが存在しなければ作成する
            if (!Directory.Exists(savePath)) Directory.CreateDirectory(savePath);

            // 保存先のアセットパス
            var assetPath = savePath + "/" + srcClip.name + ".anim";

            // アセットとしてサブディレクトリへ保存する
            AssetDatabase.CreateAsset(newClip, assetPath);

            return newClip;
        }

        /// <summary>
        /// カーブオブジェクトの値を決め打ちで再打刻する
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="clip"></param>
        private static AnimationCurve EvaluateAllFrame(AnimationCurve curve, AnimationClip clip)
        {
            // 対象のクリップ毎にキーフレーム参照用カウント用変数
            var keyFrame = 0;
            // Frames run from 0 to totalFrame, both ends included; e.g. a 1 s clip at 30 fps gives
            // 31 keys at 0 to 30/30 s.
            var totalFrame = Mathf.CeilToInt(clip.length * clip.frameRate);
            // Keys are added in rising time order, one per frame, so the key for a frame always
            // sits at index frame in newCurve; the tangent edits below rely on that.
            var newCurve = new AnimationCurve();
            for (int frame = 0; frame <= totalFrame; frame++)
            {
                float lerpTime = frame / clip.frameRate;
                // keyFrame points at the next source key not yet passed. Example: a 0.5 s clip at
                // 30 fps with keys at 0 and 0.5 s gives frames 0 to 15; frame 0 matches key 0,
                // frames 1 to 14 fall between keys, and frame 15 at 15/30 = 0.5 s matches key 1.
                bool isKeyframeMatch = curve.keys[keyFrame].time == lerpTime;

                // 新規のキーリストへ値を打刻
                newCurve.AddKey(new Keyframe(lerpTime, curve.Evaluate(lerpTime)));

                // On a frame that lands exactly on a source key, that key's value and both
                // tangents replace the sampled ones, so the curve's shape there is kept.
                if (isKeyframeMatch)
                {
                    // キーフレームが合致する場合、そのキーフレームのアニメーション情報をなるべく残す
                    // keys returns a copy, so the edited keys are set back on the curve.
                    var newKeys = newCurve.keys;
                    newKeys[frame].value = curve.keys[keyFrame].value;
                    newKeys[frame].inTangent = curve.keys[keyFrame].inTangent;
                    newKeys[frame].outTangent = curve.keys[keyFrame].outTangent;
                    newCurve.keys = newKeys;

                    // After the last source key the index is pulled back to it; in the example
                    // keyFrame reaches 2 after frame 15 and returns to 1.
                    keyFrame++;
                }
                else
                {
                    // 線形補間
                    AnimationUtility.SetKeyLeftTangentMode(newCurve, frame, AnimationUtility.TangentMode.Linear);
                    // Frames between source keys get linear tangents on both sides, so the copy
                    // runs in straight lines from frame to frame.
                    AnimationUtility.SetKeyRightTangentMode(newCurve, frame, AnimationUtility.TangentMode.Linear);

                    // 補間点リストのインデックスを進める
                    keyFrame = lerpTime > curve.keys[keyFrame].time ? keyFrame + 1 : keyFrame;
                }


                // 参照用キーフレームが総数を超えてしまうのを防ぐ
                if (curve.keys.Length <= keyFrame)
                {
                    // 各フレームの重複回避用カウントを減らす
                    keyFrame--;
                }
            }

            return newCurve;
        }

        /// <summary>
        /// Matches by name, not by reference. Example: with clips [A, B, C] and B replaced by B2, a
        /// list read back as [A, C, B2] is restored to [A, B2, C].
        /// </summary>
        public static void ReplaceAnimationClip(Animation anim, AnimationClip targetClip, AnimationClip newClip)
        {
            // anim.gameObjectのアニメーション一覧から同名のクリップの位置を取得する
            var index = AnimationUtility.GetAnimationClips(anim.gameObject).ToList().FindIndex(clip => clip.name == targetClip.name);

            // 同名のクリップが見つからなかったら何もしない
            if (index == -1) return;

            // RemoveClip/AddClipでインデックスがずれるため、元の位置をキャッシュしておいて後で復元することで対応する
            anim.clip = newClip; // newClip が無い状態でRemoveを呼ぶとアニメーションが空で上書きされてしまうので、RemoveClipの前に差し込む

            anim.RemoveClip(targetClip);
            anim.AddClip(newClip, newClip.name);

            // RemoveClip/AddClipを行った後はインデックスの並びが変わるので、元の並びに直す
            var correctedClips = CorrectAnimationClipIndex(anim, newClip, index);

            AnimationUtility.SetAnimationClips(anim, correctedClips.ToArray());
        }

        /// <summary>
        /// Moves newClip back to orgIndex, shifting the clips from there on by one.
        /// </summary>
        private static List<AnimationClip> CorrectAnimationClipIndex(Animation anim, AnimationClip newClip, int orgIndex)
        {
            // 現在のアニメーション一覧を取得
            List<AnimationClip> correctedClips = AnimationUtility.GetAnimationClips(anim.gameObject).ToList();

            // カレントと差し替え後のアニメーションが違う並びであった場合、差し替え後が元の位置になるように並び替える
            if (correctedClips[orgIndex] != newClip)
            {
                // The new clip is looked up by name as well; if no clip has that name, the list is
                // returned unchanged.
                var replaceClipIndex = correctedClips.FindIndex(clip => clip.name == newClip.name);

                // 既にアニメーションの位置が置き換わっている場合は更に何もしない
                if (orgIndex == replaceClipIndex) return correctedClips;

                // 置き換え対象のクリップが見つからない場合は何もしない
                if (replaceClipIndex < 0) return correctedClips;

                // Moved, not swapped, so the clips after it keep their order.
                correctedClips.RemoveAt(replaceClipIndex);
                correctedClips.Insert(orgIndex, newClip);
            }

            return correctedClips;
        }
    }
}
