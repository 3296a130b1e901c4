using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// Plays a clip's keyframes onto the 71 avatar bones, which start at identity.
    /// </summary>
    public class CustomAvatarAnimationPlayer
    {
        readonly TimeSpan length;
        readonly List<Keyframe> keyframes;
        readonly Matrix[] boneTransforms = new Matrix[71];
        TimeSpan currentPosition = TimeSpan.Zero;

        /// <summary>
        /// Index of the next keyframe to apply; every keyframe before it has been applied.
        /// </summary>
        public int currentKeyframe = 0;

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, List<Keyframe> keyframes)
        {
            this.length = length;
            this.keyframes = keyframes;
            for (int i = 0; i < boneTransforms.Length; i++)
            {
                boneTransforms[i] = Matrix.Identity;
            }
            BoneTransforms = new ReadOnlyCollection<Matrix>(boneTransforms);
        }

        public TimeSpan Length
        {
            get { return length; }
        }

        public ReadOnlyCollection<Matrix> BoneTransforms { get; private set; }

        /// <summary>
        /// Setting the position rewinds to it: the keyframes are applied again from the first up
        /// to that time.
        /// </summary>
        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set
            {
                currentPosition = value;
                currentKeyframe = 0;
                ApplyKeyframes();
            }
        }

        /// <summary>
        /// Moves the position on and applies every keyframe it has reached. Past Length the clip
        /// starts over when loop is true, and otherwise stops at exactly Length.
        /// </summary>
        public void Update(TimeSpan elapsedTime, bool loop)
        {
            TimeSpan time = currentPosition + elapsedTime;
            if (time > length)
            {
                if (loop)
                {
                    time = TimeSpan.FromTicks(time.Ticks % length.Ticks);
                    currentKeyframe = 0;
                }
                else
                {
                    time = length;
                }
            }
            currentPosition = time;
            ApplyKeyframes();
        }

        void ApplyKeyframes()
        {
            while (currentKeyframe < keyframes.Count && keyframes[currentKeyframe].Time <= currentPosition)
            {
                Keyframe keyframe = keyframes[currentKeyframe];
                boneTransforms[keyframe.Bone] = keyframe.Transform;
                currentKeyframe++;
            }
        }
    }
}
