/*
 * Builds DOTween tweens and sequences that scale, move, deal, fade shadows of and give feedback on
 * game objects, playing sounds through AudioManager either immediately, at tween start or from
 * sequence callbacks. Each Animation subclass adds one item's tween into a Sequence passed by ref,
 * and the base class chooses the insert time from a fixed delay, ExtraOffset and either a growing
 * stagger (Sequential) or a random jitter (Simultaneous). AnimationHelper.Animate,
 * InsertCustomAnimation and AppendCustomAnimation loop over items and hand each to an Animation.
 * The last two call Reset first, but Animate does not, so the stagger of a reused Animation
 * instance continues from where it stopped.
 */
using DG.Tweening;
using UnityEngine;
using JalvaNor.Penguin.Source.Managers;
using System.Collections.Generic;
using JalvaNor.Penguin.Audio;
using JetBrains.Annotations;
using JalvaNor.Penguin.Scenes.Games;
using System;
using JalvaNor.Penguin.Scenes.Games.Components;

namespace JalvaNor.Penguin.Scenes.Games.Helpers {
    /// <summary>
    /// Provides methods for creating DOTween animations.
    /// </summary>
    public static class AnimationHelper {
        /// <summary>
        /// Range of the random jitter added to each item's insert time in Simultaneous mode.
        /// </summary>
        private const float minDelay = 0f;
        private const float maxDelay = .1f;

        /// <summary>
        /// Range of the length of each item's scale or move tween in the Animation subclasses.
        /// </summary>
        private const float minDuration = .4f;
        private const float maxDuration = .45f;

        /// <summary>
        /// Range of the per-item stagger step in Sequential mode; with four items the stagger
        /// offsets run 0, about 0.15–0.21, about 0.30–0.42 and about 0.45–0.63.
        /// </summary>
        private const float minOffset = .15f;
        private const float maxOffset = .21f;

        /// <summary>
        /// Each read draws a fresh value, so every item gets its own delay, duration or offset.
        /// </summary>
        public static float RandomDelay => UnityEngine.Random.Range(minDelay, maxDelay);
        public static float RandomDuration => UnityEngine.Random.Range(minDuration, maxDuration);
        public static float RandomOffset => UnityEngine.Random.Range(minOffset, maxOffset);

        /// <summary>
        /// Default animation duration.
        /// </summary>
        public const float DefaultAnimationDuration = .6f;

        /// <summary>
        /// Default short animation duration.
        /// </summary>
        public const float ShortAnimationDuration = .3f;

        /// <summary>
        /// Positive feedback animation duration.
        /// </summary>
        public const float PositiveFeedbackDuration = .5f;

        /// <summary>
        /// Builds a new sequence from every item and starts it; because Reset is not called, a
        /// Sequential animation reused here keeps its previous stagger offset.
        /// </summary>
        public static Tween Animate(
                [NotNull, ItemNotNull] IEnumerable<GameObject> items,
                [NotNull] Animation animation) {
            var sequence = DOTween.Sequence();

            foreach (var item in items)
                animation.Animate(ref sequence, item);

            sequence.Play();
            return sequence;
        }

        /// <summary>
        /// Stores the clip and ignore list on the animation and returns it for chaining; a null
        /// ignore list means every item gets the sound, and a second call replaces both values.
        /// </summary>
        [NotNull]
        public static PopAnimation PlayAudioForEachPop<T>(
                [NotNull] this T a,
                [NotNull] AudioClip clip,
                [CanBeNull, ItemNotNull] List<GameObject> ignoreList = null)
                where T : PopAnimation {
            a.Clip = clip;
            a.IgnoreList = ignoreList;
            return a;
        }

        /// <summary>
        /// A null clip leaves the sequence unchanged.
        /// </summary>
        [NotNull]
        public static Sequence InsertAudio([NotNull] this Sequence s, [CanBeNull] AudioClip clip) {
            if (clip == null)
                return s;

            // The callback time is the sequence's length, minus time already played, at the moment
            // of the call; PopAnimation calls this before inserting the item's own tween, so the
            // sound lands at the end of the content added up to then, which is 0 for an empty
            // sequence.
            s.InsertCallback(s.Duration() - s.Elapsed(), () => {
                var audio = AudioManager.Instance.PlayAudio(
                        clip,
                        a => {
                            // Pitch and volume are reset to 1 inside the setup callback, then
                            // overwritten below with a random value between 0.9 and 1.1 so
                            // repeated sounds vary.
                            a.pitch = 1f;
                            a.volume = 1f;
                        });
                audio.pitch = UnityEngine.Random.Range(.9f, 1.1f);
                audio.volume = UnityEngine.Random.Range(.9f, 1.1f);
            });

            return s;
        }

        /// <summary>
        /// Resets the stagger, then inserts each item at times measured from the sequence start, so
        /// the new tweens can overlap content already in it.
        /// </summary>
        public static Sequence InsertCustomAnimation(
                [NotNull] this Sequence s,
                [NotNull, ItemNotNull] IEnumerable<GameObject> items,
                [NotNull] Animation animation) {
            animation.Reset();

            foreach (var item in items)
                animation.Animate(ref s, item);

            return s;
        }

        public static Sequence AppendCustomAnimation(
                [NotNull] this Sequence s,
                [NotNull, ItemNotNull] IEnumerable<GameObject> items,
                [NotNull] Animation animation) {
            // Stagger restarts at zero for this batch.
            animation.Reset();
            // Shifts every item past the existing content; for a 1.2 s sequence with a 0.3 s delay
            // and an InsertTime of 0.1, the first item is inserted at 1.6.
            var animationDelay = s.Duration() + s.Delay();
            var previousOffset = animation.ExtraOffset;
            animation.ExtraOffset = animationDelay;

            foreach (var item in items)
                animation.Animate(ref s, item);

            // Restores the earlier offset so the same instance can later be used without the
            // shift.
            animation.ExtraOffset = previousOffset;

            return s;
        }

        public static void DoRave([NotNull, ItemNotNull] IEnumerable<GameObject> items) {
        }

        /// <summary>
        /// The positive sound plays immediately at call time, not when the sequence starts.
        /// </summary>
        public static Tween ShowPositiveFeedback([NotNull] GameScene scene, [NotNull] GameObject target) {
            AudioManager.Instance.PlayAudio(Sounds.Instance.GameFeedbackPositive);
            
            // Captured before the rise so StopRise returns to this scale rather than to the
            // enlarged one.
            var originalScale = target.transform.localScale;

            // Particles at time 0, a 0.25 s rise to 1.2x, a 0.5 s hold, then about 0.167 s back
            // down, about 0.92 s in all.
            var feedback = DOTween.Sequence()
                                  .AppendCallback(() => EmitParticles(scene, target))
                                  .Append(StartRise(target))
                                  .AppendInterval(PositiveFeedbackDuration)
                                  .Append(StopRise(target, originalScale));

            // Keeps the target on the front sorting layer for the whole sequence; StartRise and
            // StopRise set the same layers on their own start and completion.
            feedback.OnStart(() => SetSortingLayer(target, "Front"));
            feedback.OnComplete(() => SetSortingLayer(target, "Default"));

            return feedback;
        }
        
        /// <summary>
        /// Shows negative feedback on the given GameObject. This can be tweened using OnComplete/Kill etc.
        /// </summary>
        [NotNull]
        public static Tween ShowNegativeFeedback([NotNull] this GameObject target) {
            // The negative sound plays at call time, whether or not the returned tween is later
            // killed.
            AudioManager.Instance.PlayAudio(Sounds.Instance.GameFeedbackNegative);
            
            var o = target.transform;
            // Punches the rotation 40 degrees around the z axis over 0.6 s with vibrato 10 and
            // elasticity 1.
            return o.DOPunchRotation(Vector3.forward * 40, DefaultAnimationDuration, 10, 1);
        }

        [NotNull]
        public static Tween Pop([NotNull] this GameObject target) {
            // Each loop takes 0.5/6 ≈ 0.083 s and six yoyo loops make three grow-and-shrink cycles
            // in 0.5 s; the even loop count ends at the starting scale.
            return target
                   .transform.DOScale(target.transform.localScale * 1.2f, .5f / 6)
                   .SetEase(Ease.InSine)
                   .SetLoops(6, LoopType.Yoyo);
        }

        [NotNull]
        public static Tween StartRise([NotNull] this GameObject target) {
            // OutBack overshoots slightly past 1.2x before settling.
            return target
                   .transform.DOScale(target.transform.localScale * 1.2f, .25f)
                   .SetEase(Ease.OutBack)
                   .OnStart(() => SetSortingLayer(target, "Front"));
        }

        [NotNull]
        public static Tween StopRise([NotNull] this GameObject target, Vector3 originalScale) {
            // 5/6/5 is about 0.167 s.
            return target
                   .transform.DOScale(originalScale, 5f / 6 / 5)
                   .SetEase(Ease.InOutSine)
                   .OnComplete(() => SetSortingLayer(target, "Default"));
        }

        public static void StartPulsate([NotNull] this GameObject target) {
            // Loops forever, about 0.167 s each way, starting from whatever the scale is at call
            // time; the id built from the instance ID lets StopPulsate find the tween, and calling
            // this twice makes two tweens sharing that id.
            target
                    .transform.DOScale(target.transform.localScale * 1.2f, 5f / 6 / 5)
                    .SetId($"{target.GetInstanceID()}-pulsate")
                    .SetEase(Ease.InOutSine)
                    .SetLoops(-1, LoopType.Yoyo);
        }

        public static void StopPulsate([NotNull] this GameObject target) {
            // Kills every tween carrying this target's pulsate id.
            DOTween.Kill($"{target.GetInstanceID()}-pulsate", true);
        }

        public static void EmitParticles([NotNull] GameScene scene, [NotNull] GameObject target) {
            // Particles are placed at the target's world position and sized by its local scale.
            scene.Player
                 .Emit(target.transform.position, target.transform.localScale);
        }

        [NotNull]
        public static Tween DoDefaultMove(
                [NotNull] this GameObject item,
                Vector3 targetPosition,
                bool useAudio = true) {
            // 0.6 s move with the slide sound, or silent when useAudio is false.
            return DoMove(item, targetPosition, DefaultAnimationDuration, useAudio ? Sounds.Instance.GameSlide : null);
        }

        [NotNull]
        public static Tween DoShortMove(
                [NotNull] this GameObject item,
                Vector3 targetPosition) {
            // 0.3 s move with the snap sound.
            return DoMove(item, targetPosition, ShortAnimationDuration, Sounds.Instance.SnapAsset);
        }

        [NotNull]
        public static Tween DoMove(
                [NotNull] this GameObject item,
                Vector3 targetPosition,
                float duration = DefaultAnimationDuration,
                [CanBeNull] AudioClip clip = null) {
            // Distance is measured when the tween is built, not when it starts.
            var distSqr = (targetPosition - item.transform.position).sqrMagnitude;
            // The move sits inside a sequence, and the sound is played from that sequence's
            // OnStart.
            return DOTween.Sequence()
                          .Append(
                                  item.transform.DOMove(targetPosition, duration)
                                      .SetEase(Ease.InOutSine))
                          .OnStart(
                                  () => {
                                      // 0.2 is a squared distance, so moves shorter than about
                                      // 0.447 units are silent; a 0.4-unit move gives 0.16 and
                                      // plays nothing.
                                      if (distSqr > .2f && clip != null) {
                                          AudioManager.Instance.PlayAudio(clip);
                                      }
                                  });
        }

        [NotNull]
        public static Tween PopIn([NotNull] this GameObject item, bool playAudio = true) {
            // From() makes the tween grow from zero to the current scale, OutBack overshooting
            // before settling.
            var tween = item
                        .transform.DOScale(UnityEngine.Vector3.zero, ShortAnimationDuration)
                        .From()
                        .SetEase(Ease.OutBack);
            if (playAudio) {
                tween.OnStart(() => { AudioManager.Instance.PlayAudio(Sounds.Instance.PopIn); });
            }

            return tween;
        }

        [NotNull]
        public static Tween PopOut([NotNull] this GameObject item, bool playAudio = true) {
            // Shrinks to zero with InBack and stays at zero when done.
            var tween = item
                        .transform.DOScale(UnityEngine.Vector3.zero, ShortAnimationDuration)
                        .SetEase(Ease.InBack);
            if (playAudio) {
                tween.OnStart(() => { AudioManager.Instance.PlayAudio(Sounds.Instance.PopOut); });
            }

            return tween;
        }

        /// <summary>
        /// A SortingGroup takes priority over a Renderer; with neither component nothing changes.
        /// </summary>
        private static void SetSortingLayer([NotNull] GameObject target, [NotNull] string layerName) {
            var sortingGroup = target.GetComponent<UnityEngine.Rendering.SortingGroup>();
            if (sortingGroup != null) {
                sortingGroup.sortingLayerName = layerName;
            }
            else {
                var renderer = target.GetComponent<Renderer>();
                if (renderer != null) {
                    renderer.sortingLayerName = layerName;
                }
            }
        }
    }
    
    /// <summary>
    /// Base of the per-item animations: subclasses build one tween per item and insert it at the
    /// time from GetInsertDelay.
    /// </summary>
    public abstract class Animation {
        public enum AnimationSequence {
            Sequential,
            Simultaneous
        }

        public enum AnimationType {
            In,
            Out
        }

        /// <summary>
        /// Base insert time, before the extra offset and any stagger or jitter.
        /// </summary>
        protected readonly float InsertTime;

        /// <summary>
        /// Grows by one random step per Sequential item and returns to zero only through Reset.
        /// </summary>
        private float sequentialOffset = 0;
        private AnimationSequence sequence;
        public AnimationSequence Sequence { get => sequence; set => sequence = value; }

        /// <summary>
        /// Added to every insert time; AppendCustomAnimation changes it temporarily.
        /// </summary>
        public float ExtraOffset = 0f;

        protected Animation(float delay, AnimationSequence sequence) {
            InsertTime = delay;
            this.sequence = sequence;
        }

        public abstract void Animate(ref Sequence s,
                [JetBrains.Annotations.NotNull] GameObject item);

        /// <summary>
        /// Must be called before a new batch for the Sequential stagger to start from zero again.
        /// </summary>
        public void Reset() {
            sequentialOffset = 0f;
        }

        protected float GetInsertDelay() {
            // AppendCustomAnimation sets ExtraOffset only while it adds its items, then restores
            // the earlier value.
            var r = InsertTime + ExtraOffset;
            switch (sequence) {
                case AnimationSequence.Sequential:
                    // The current offset is used before it grows, so the first item gets no
                    // stagger; with InsertTime 0.2 the items land at 0.2, about 0.35–0.41, and so
                    // on.
                    r += sequentialOffset;
                    sequentialOffset += AnimationHelper.RandomOffset;
                    break;
                case AnimationSequence.Simultaneous:
                    // Simultaneous items ignore the stagger and each get their own 0–0.1 s jitter.
                    r += AnimationHelper.RandomDelay;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return r;
        }
    }

    public class PopAnimation : Animation {
        private AnimationType type;
        public AnimationType Type { get => type; set => type = value; }
        /// <summary>
        /// With no clip, InsertAudio leaves the sequence unchanged and no sound is added.
        /// </summary>
        [CanBeNull] internal AudioClip Clip;
        [CanBeNull, ItemNotNull] internal List<GameObject> IgnoreList;
        public Action OnPlay;

        public PopAnimation(
                float delay = 0f, AnimationSequence sequence = AnimationSequence.Sequential, AnimationType type = AnimationType.In)
                : base(delay, sequence) {
            this.type = type;
        }

        public override void Animate(ref Sequence s,
                                     [JetBrains.Annotations.NotNull] GameObject item) {
            Vector3 from;
            Vector3 to;

            switch (type) {
                case AnimationType.In:
                    from = Vector3.zero;
                    // The target scale is read before the line below overwrites it; an item
                    // already at zero scale would tween from zero to zero.
                    to = item.transform.localScale;
                    break;
                case AnimationType.Out:
                    to = Vector3.zero;
                    from = item.transform.localScale;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The start scale is applied while the sequence is being built, so In items are hidden
            // from then until their tween plays.
            item.transform.localScale = from;
            var t = item.transform.DOScale(to, AnimationHelper.RandomDuration);
            switch (type) {
                case AnimationType.In:
                    t.SetEase(Ease.OutBack);
                    break;
                case AnimationType.Out:
                    t.SetEase(Ease.InBack);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Items in the ignore list add no sound callback.
            if (IgnoreList == null || !IgnoreList.Contains(item)) {
                s.InsertAudio(Clip);
            }

            // OnPlay is read when the tween starts, so it can be assigned after Animate has run.
            t.OnStart(() => OnPlay?.Invoke());

            s.Insert(GetInsertDelay(), t);
        }
    }

    public class MoveAnimation : Animation {
        public enum MoveMode {
            From,
            To
        }

        private readonly MoveMode moveMode;
        private readonly Vector3 positionOffset;
        public Action OnMove;

        public MoveAnimation(
                float delay,
                AnimationSequence sequence,
                Vector3 positionOffset,
                MoveMode mode)
                : base(delay, sequence) {
            this.positionOffset = positionOffset;
            moveMode = mode;
        }

        public override void Animate(ref Sequence s,
                                     [JetBrains.Annotations.NotNull] GameObject item) {
            Vector3 from;
            Vector3 to;

            switch (moveMode) {
                case MoveMode.From:
                    // Offsets are in world space; From mode moves the item out by the offset and
                    // animates it back to where it was.
                    from = item.transform.position + positionOffset;
                    to = item.transform.position;
                    break;
                case MoveMode.To:
                    from = item.transform.position;
                    to = item.transform.position + positionOffset;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The item jumps to its start position when the sequence is built, not when its tween
            // starts.
            item.transform.position = from;
            var t = item.transform
                        .DOMove(to, AnimationHelper.RandomDuration)
                        .SetEase(Ease.InOutSine)
                        .OnStart(() => OnMove?.Invoke());

            s.Insert(GetInsertDelay(), t);
        }
    }

    public class DealAnimation : Animation {
        /// <summary>
        /// World position that items are dealt in from or out to.
        /// </summary>
        readonly Vector3 dealPosition;
        readonly AnimationType animationType;
        public Action OnDeal;

        public DealAnimation(
                float delay,
                AnimationSequence sequence,
                Vector3 dealPosition,
                AnimationType animationType = AnimationType.In)
                : base(delay, sequence) {
            this.dealPosition = dealPosition;
            this.animationType = animationType;
        }

        public override void Animate(ref Sequence s,
                                     [JetBrains.Annotations.NotNull] GameObject item) {
            Vector3 from;
            Vector3 to;
            switch (animationType) {
                case AnimationType.In:
                    from = dealPosition;
                    to = item.transform.position;
                    break;
                case AnimationType.Out:
                    from = item.transform.position;
                    to = dealPosition;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // As in the other subclasses, the start position is applied while building.
            item.transform.position = from;

            var duration = AnimationHelper.RandomDuration;

            // X and Y move separately inside a nested sequence, leaving Z untouched.
            var moveSeq = DOTween.Sequence();
            moveSeq.Insert(0f, item.transform.DOMoveX(to.x, duration).SetEase(Ease.InOutSine));
            moveSeq.Insert(0f, item.transform.DOMoveY(to.y, duration).SetEase(Ease.InOutSine));

            // Signed angle about z between straight up (In) or down (Out) and the travel
            // direction; travelling straight up when dealt In gives 0 and no tilt, travelling
            // right gives −90.
            var angle = Vector3.SignedAngle(
                    animationType == AnimationType.In ? Vector3.up : Vector3.down,
                    to - from,
                    Vector3.forward);
            // Rotates to that angle in half the duration, then the yoyo brings it back, taking the
            // full duration; DOLocalRotate also sets the x and y angles to zero.
            moveSeq.Insert(
                    0f,
                    item
                            .transform
                            .DOLocalRotate(Vector3.forward * angle, duration / 2f)
                            .SetLoops(2, LoopType.Yoyo));

            // The callback and the slide sound fire when this item's nested sequence starts, not
            // when the outer sequence does.
            moveSeq.OnStart(() => {
                OnDeal?.Invoke();
                AudioManager.Instance.PlayAudio(
                        animationType == AnimationType.In
                                ? Sounds.Instance.SlideIn
                                : Sounds.Instance.SlideOut);
            });

            s.Insert(GetInsertDelay(), moveSeq);
        }
    }

    public class ShadowAnimation : Animation {
        private readonly AnimationType type;

        public ShadowAnimation(
                float delay, AnimationSequence sequence, AnimationType type)
                : base(delay, sequence) {
            this.type = type;
        }

        public override void Animate(ref Sequence s,
                                     [JetBrains.Annotations.NotNull] GameObject item) {
            // Items without a CMData component or without a ShadowObject under the key are skipped
            // before GetInsertDelay is called, so they do not advance the Sequential stagger.
            var component = item.GetComponent<CMData>();
            if (component == null) {
                return;
            }
            var shadow = component.GetData("penguin.game.shadowobject") as ShadowObject;
            if (shadow == null) {
                return;
            }

            Tween t;
            switch (type) {
                case AnimationType.In:
                    t = shadow.AnimateInAnimation();
                    break;
                case AnimationType.Out:
                    t = shadow.AnimateOutAnimation();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            s.Insert(GetInsertDelay(), t);
        }
    }
}
