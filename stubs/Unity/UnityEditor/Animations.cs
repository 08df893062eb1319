// Stand-in for Unity's API (animator controllers), written from the project's call sites.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEditor.Animations
{
    public class AnimatorStateTransition : Object { }

    public class AnimatorState : Object
    {
        public Motion motion { get; set; }
        /// <summary>
        /// Ignores destinationState and returns a transition the state does not keep, unlike Unity,
        /// which adds it to the state.
        /// </summary>
        public AnimatorStateTransition AddTransition(AnimatorState destinationState) => new AnimatorStateTransition();
    }

    public class AnimatorStateMachine : Object
    {
        internal readonly List<AnimatorState> States = new List<AnimatorState>();

        public AnimatorState AddState(string name)
        {
            var state = new AnimatorState { name = name };
            States.Add(state);
            return state;
        }
    }

    public class AnimatorControllerLayer
    {
        public string name;
        public AnimatorStateMachine stateMachine;
        public bool iKPass;
    }

    public class AnimatorController : RuntimeAnimatorController
    {
        private List<AnimatorControllerLayer> _layers = new List<AnimatorControllerLayer>();

        /// <summary>Copies of the layers; their state machines are shared, as in the editor.</summary>
        public AnimatorControllerLayer[] layers
        {
            get => _layers.Select(l => new AnimatorControllerLayer { name = l.name, stateMachine = l.stateMachine, iKPass = l.iKPass }).ToArray();
            set => _layers = value.ToList();
        }

        public void AddLayer(string name) =>
            _layers.Add(new AnimatorControllerLayer { name = name, stateMachine = new AnimatorStateMachine { name = name } });

        public AnimatorState AddMotion(Motion motion)
        {
            var state = _layers[0].stateMachine.AddState(motion.name);
            state.motion = motion;
            return state;
        }

        /// <summary>
        /// Lists only clips set directly as a state's motion, unlike Unity, which also lists clips
        /// inside blend trees.
        /// </summary>
        public override AnimationClip[] animationClips =>
            _layers.SelectMany(l => l.stateMachine.States).Select(s => s.motion).OfType<AnimationClip>().ToArray();

        internal override bool IKPass => _layers.Any(l => l.iKPass);

        public static AnimatorController CreateAnimatorControllerAtPath(string path)
        {
            var controller = new AnimatorController();
            controller.AddLayer("Base Layer");
            AssetDatabase.CreateAsset(controller, path);
            return controller;
        }
    }
}
