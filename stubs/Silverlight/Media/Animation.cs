// Stand-in for the Silverlight runtime (not the real one): storyboards, animations, easing and DispatcherTimer,
// all driven by a virtual clock that only the host advances (no real timers, no threads).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows.Media.Animation
{
    public enum FillBehavior { HoldEnd, Stop }
    public enum EasingMode { EaseOut, EaseIn, EaseInOut }

    public interface IEasingFunction
    {
        double Ease(double normalizedTime);
    }

    public abstract class EasingFunctionBase : DependencyObject, IEasingFunction
    {
        internal EasingFunctionBase() => EasingMode = EasingMode.EaseOut;
        public EasingMode EasingMode { get; set; }
        public double Ease(double normalizedTime)
        {
            double t = Math.Max(0, Math.Min(1, normalizedTime));
            switch (EasingMode)
            {
                case EasingMode.EaseIn: return EaseInCore(t);
                case EasingMode.EaseOut: return 1 - EaseInCore(1 - t);
                default: return t < 0.5 ? EaseInCore(2 * t) / 2 : (1 - EaseInCore(2 - 2 * t)) / 2 + 0.5;
            }
        }
        protected abstract double EaseInCore(double normalizedTime);
    }

    public sealed class CircleEase : EasingFunctionBase
    {
        public CircleEase() { }
        protected override double EaseInCore(double t) => 1 - Math.Sqrt(Math.Max(0, 1 - t * t));
    }

    public struct KeyTime
    {
        private readonly TimeSpan _ts;
        private KeyTime(TimeSpan ts) => _ts = ts;
        public static KeyTime FromTimeSpan(TimeSpan timeSpan) => new KeyTime(timeSpan);
        public TimeSpan TimeSpan => _ts;
        public static implicit operator KeyTime(TimeSpan timeSpan) => new KeyTime(timeSpan);
    }

    /// <summary>
    /// Timeline here has no BeginTime, SpeedRatio, AutoReverse or RepeatBehavior, which
    /// Silverlight's Timeline has, so each animation starts with its storyboard and plays once at
    /// normal speed.
    /// </summary>
    public abstract class Timeline : DependencyObject
    {
        internal DependencyObject Target;

        internal Timeline() { Duration = Duration.Automatic; FillBehavior = FillBehavior.HoldEnd; }

        public Duration Duration { get; set; }
        public FillBehavior FillBehavior { get; set; }
        public event EventHandler Completed;

        internal void RaiseCompleted() { var h = Completed; if (h != null) h(this, EventArgs.Empty); }

        // Length of one run of an animation (Automatic is one second, as in SL).
        internal virtual TimeSpan NaturalLength => Duration.HasTimeSpan ? Duration.TimeSpan : TimeSpan.FromSeconds(1);
    }

    public sealed class TimelineCollection : PresentationFrameworkCollection<Timeline>
    {
        internal TimelineCollection() { }
    }

    public sealed class DoubleAnimation : Timeline
    {
        public DoubleAnimation() { }
        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }
        public IEasingFunction EasingFunction { get; set; }
    }

    public abstract class ObjectKeyFrame : DependencyObject
    {
        internal ObjectKeyFrame() { }
        public KeyTime KeyTime { get; set; }
        public object Value { get; set; }
    }

    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame
    {
        public DiscreteObjectKeyFrame() { }
    }

    public sealed class ObjectKeyFrameCollection : PresentationFrameworkCollection<ObjectKeyFrame>
    {
        internal ObjectKeyFrameCollection() { }
    }

    public sealed class ObjectAnimationUsingKeyFrames : Timeline
    {
        private readonly ObjectKeyFrameCollection _frames = new ObjectKeyFrameCollection();
        public ObjectAnimationUsingKeyFrames() { }
        public ObjectKeyFrameCollection KeyFrames => _frames;
        internal override TimeSpan NaturalLength
        {
            get
            {
                if (Duration.HasTimeSpan) return Duration.TimeSpan;
                TimeSpan max = TimeSpan.Zero;
                foreach (ObjectKeyFrame f in _frames) if (f.KeyTime.TimeSpan > max) max = f.KeyTime.TimeSpan;
                return max;
            }
        }
    }

    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);

        private readonly TimelineCollection _children = new TimelineCollection();
        private List<Track> _tracks = new List<Track>();
        internal TimeSpan BeginTime, Length;
        internal Dictionary<string, object> NameScope; // set for storyboards built by a template

        public Storyboard() { }

        public TimelineCollection Children => _children;

        public static void SetTarget(Timeline timeline, DependencyObject target) { if (timeline == null) throw new ArgumentNullException("timeline"); timeline.Target = target; }
        public static void SetTargetName(Timeline element, string name) => element.SetValue(TargetNameProperty, name);
        public static string GetTargetName(Timeline element) => (string)element.GetValue(TargetNameProperty);
        public static void SetTargetProperty(Timeline element, PropertyPath path) => element.SetValue(TargetPropertyProperty, path);
        public static PropertyPath GetTargetProperty(Timeline element) => (PropertyPath)element.GetValue(TargetPropertyProperty);

        // Starts at the current clock time; values are set at once and then follow the clock. Completed comes on a later Advance.
        public void Begin()
        {
            List<Track> tracks = Resolve();
            ReleaseTracks(false);
            _tracks = tracks;
            foreach (Track t in tracks) AnimationClock.TakeOver(t);
            BeginTime = AnimationClock.Now;
            Length = Duration.HasTimeSpan ? Duration.TimeSpan : TimeSpan.Zero;
            if (!Duration.HasTimeSpan) foreach (Track t in tracks) if (t.Anim.NaturalLength > Length) Length = t.Anim.NaturalLength;
            AnimationClock.Active.Remove(this);
            AnimationClock.Active.Add(this);
            Apply(TimeSpan.Zero);
        }

        // Removes the storyboard's animated values; no Completed.
        public void Stop()
        {
            AnimationClock.Active.Remove(this);
            ReleaseTracks(true);
        }

        // Visual states: the final values are set at once and held until the state is left.
        internal void BeginState()
        {
            List<Track> tracks = Resolve();
            ReleaseTracks(true);
            _tracks = tracks;
            foreach (Track t in tracks) { AnimationClock.TakeOver(t); t.Set(t.ValueAt(t.Anim.NaturalLength, true)); }
        }

        internal void Apply(TimeSpan elapsed)
        {
            foreach (Track t in _tracks) if (t.Owned) t.Set(t.ValueAt(elapsed, false));
        }

        internal void Complete()
        {
            AnimationClock.Active.Remove(this);
            Apply(Length);
            foreach (Track t in _tracks)
                if (FillBehavior == FillBehavior.Stop || t.Anim.FillBehavior == FillBehavior.Stop) t.Release();
            foreach (Timeline c in _children) c.RaiseCompleted();
            RaiseCompleted();
        }

        private void ReleaseTracks(bool clearValues)
        {
            foreach (Track t in _tracks) if (clearValues) t.Release(); else AnimationClock.Disown(t);
            _tracks = new List<Track>();
        }

        private List<Track> Resolve()
        {
            var list = new List<Track>();
            foreach (Timeline child in _children)
            {
                DependencyObject target = child.Target ?? Target;
                string name = GetTargetName(child) ?? GetTargetName(this);
                if (target == null && name != null)
                {
                    object o = null;
                    if (NameScope == null || !NameScope.TryGetValue(name, out o))
                        throw new InvalidOperationException("Cannot resolve Storyboard.TargetName '" + name + "'.");
                    target = o as DependencyObject;
                }
                if (target == null) throw new InvalidOperationException("The animation has no target (Storyboard.SetTarget or TargetName).");
                PropertyPath path = GetTargetProperty(child) ?? GetTargetProperty(this);
                DependencyProperty dp = path == null ? null : path.Resolve(target.GetType());
                if (dp == null) throw new InvalidOperationException("Cannot resolve Storyboard.TargetProperty '" + (path == null ? "" : path.Path) + "' on " + target.GetType().Name + ".");
                if (child is DoubleAnimation && dp.PropertyType != typeof(double))
                    throw new InvalidOperationException("DoubleAnimation cannot animate " + dp + " of type " + dp.PropertyType.Name + ".");
                // Only DoubleAnimation and ObjectAnimationUsingKeyFrames are accepted as children
                // here, and any other child throws when the storyboard starts; Silverlight also
                // runs ColorAnimation and PointAnimation in a Storyboard.
                if (!(child is DoubleAnimation) && !(child is ObjectAnimationUsingKeyFrames))
                    throw new InvalidOperationException(child.GetType().Name + " is not supported in a Storyboard here.");
                list.Add(new Track(this, child, target, dp));
            }
            return list;
        }
    }

    // One animated property of one target, owned by at most one storyboard at a time.
    internal sealed class Track
    {
        public readonly Storyboard Board;
        public readonly Timeline Anim;
        public readonly DependencyObject Target;
        public readonly DependencyProperty Property;
        public bool Owned;
        private readonly object _start, _base;

        public Track(Storyboard board, Timeline anim, DependencyObject target, DependencyProperty dp)
        {
            Board = board; Anim = anim; Target = target; Property = dp;
            _start = target.GetValue(dp);
            _base = target.GetBaseValue(dp);
        }

        public object ValueAt(TimeSpan elapsed, bool final)
        {
            var da = Anim as DoubleAnimation;
            if (da != null)
            {
                double from = da.From ?? (double)_start;
                double to = da.To ?? (da.By.HasValue ? from + da.By.Value : (double)_base);
                double len = Anim.NaturalLength.TotalMilliseconds;
                double p = final || len <= 0 ? 1 : Math.Max(0, Math.Min(1, elapsed.TotalMilliseconds / len));
                if (da.EasingFunction != null) p = da.EasingFunction.Ease(p);
                return from + (to - from) * p;
            }
            var oa = (ObjectAnimationUsingKeyFrames)Anim;
            object value = _start;
            TimeSpan best = TimeSpan.MinValue;
            foreach (ObjectKeyFrame f in oa.KeyFrames)
                if ((final || f.KeyTime.TimeSpan <= elapsed) && f.KeyTime.TimeSpan >= best) { best = f.KeyTime.TimeSpan; value = f.Value; }
            if (value is string && Property.PropertyType != typeof(string) && Property.PropertyType != typeof(object))
                value = XamlReader.ConvertValue((string)value, Property.PropertyType, null);
            return value;
        }

        public void Set(object value) { if (Owned) Target.SetAnimatedValue(Property, value); }

        public void Release()
        {
            if (!Owned) return;
            AnimationClock.Disown(this);
            Target.ClearAnimatedValue(Property);
        }
    }

    internal static class AnimationClock
    {
        private sealed class KeyComparer : IEqualityComparer<KeyValuePair<DependencyObject, DependencyProperty>>
        {
            public bool Equals(KeyValuePair<DependencyObject, DependencyProperty> a, KeyValuePair<DependencyObject, DependencyProperty> b) => ReferenceEquals(a.Key, b.Key) && a.Value == b.Value;
            public int GetHashCode(KeyValuePair<DependencyObject, DependencyProperty> k) => RuntimeHelpers.GetHashCode(k.Key) ^ RuntimeHelpers.GetHashCode(k.Value);
        }

        // Per thread, like the rest of the runtime state.
        [ThreadStatic] internal static TimeSpan Now;
        [ThreadStatic] private static List<Storyboard> s_active;
        [ThreadStatic] private static List<DispatcherTimer> s_timers;
        [ThreadStatic] private static Dictionary<KeyValuePair<DependencyObject, DependencyProperty>, Track> s_ownersMap;
        internal static List<Storyboard> Active => s_active ?? (s_active = new List<Storyboard>());
        internal static List<DispatcherTimer> Timers => s_timers ?? (s_timers = new List<DispatcherTimer>());
        private static Dictionary<KeyValuePair<DependencyObject, DependencyProperty>, Track> s_owners { get => s_ownersMap ?? (s_ownersMap = NewOwners()); set => s_ownersMap = value; }

        private static Dictionary<KeyValuePair<DependencyObject, DependencyProperty>, Track> NewOwners()
        {
            return new Dictionary<KeyValuePair<DependencyObject, DependencyProperty>, Track>(new KeyComparer());
        }

        internal static void Reset()
        {
            Now = TimeSpan.Zero;
            s_active = null;
            foreach (DispatcherTimer t in Timers) t.IsEnabledInternal = false;
            s_timers = null;
            s_owners = NewOwners();
        }

        // A newly started animation takes the property over from whichever storyboard had it.
        internal static void TakeOver(Track t)
        {
            var key = new KeyValuePair<DependencyObject, DependencyProperty>(t.Target, t.Property);
            Track old;
            if (s_owners.TryGetValue(key, out old)) old.Owned = false;
            s_owners[key] = t;
            t.Owned = true;
        }

        internal static void Disown(Track t)
        {
            var key = new KeyValuePair<DependencyObject, DependencyProperty>(t.Target, t.Property);
            Track cur;
            if (s_owners.TryGetValue(key, out cur) && cur == t) s_owners.Remove(key);
            t.Owned = false;
        }

        // Moves the clock forward, firing due timers and completing storyboards in time order.
        internal static void Advance(TimeSpan delta)
        {
            if (delta < TimeSpan.Zero) throw new ArgumentOutOfRangeException("delta", "The clock cannot go back.");
            TimeSpan end = Now + delta;
            for (int guard = 0; ; guard++)
            {
                if (guard > 1000000) throw new InvalidOperationException("Too many timer ticks and animation completions in one Advance.");
                TimeSpan? next = null;
                foreach (Storyboard s in Active) { TimeSpan t = s.BeginTime + s.Length; if (t <= end && (next == null || t < next)) next = t; }
                foreach (DispatcherTimer d in Timers) if (d.Due <= end && (next == null || d.Due < next)) next = d.Due;
                if (next == null) break;
                if (next.Value > Now) Now = next.Value;
                foreach (Storyboard s in Active.ToArray()) s.Apply(Now - s.BeginTime);
                foreach (Storyboard s in Active.ToArray()) if (s.BeginTime + s.Length <= Now && Active.Contains(s)) s.Complete();
                foreach (DispatcherTimer d in Timers.ToArray())
                    if (d.Due <= Now && Timers.Contains(d)) { d.Due = Now + d.Step; d.RaiseTick(); }
            }
            Now = end;
            foreach (Storyboard s in Active.ToArray()) s.Apply(Now - s.BeginTime);
        }
    }
}

namespace System.Windows.Threading
{
    using System.Windows.Media.Animation;

    // Ticks on the virtual clock, repeatedly every Interval until stopped.
    public class DispatcherTimer
    {
        internal TimeSpan Due;
        internal bool IsEnabledInternal;

        public DispatcherTimer() { }

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get { return IsEnabledInternal; } set { if (value) Start(); else Stop(); } }
        public event EventHandler Tick;

        // A zero interval still advances by 1 ms per tick.
        internal TimeSpan Step => Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);

        public void Start()
        {
            Due = AnimationClock.Now + Step;
            IsEnabledInternal = true;
            if (!AnimationClock.Timers.Contains(this)) AnimationClock.Timers.Add(this);
        }

        public void Stop()
        {
            IsEnabledInternal = false;
            AnimationClock.Timers.Remove(this);
        }

        internal void RaiseTick() { var h = Tick; if (h != null) h(this, EventArgs.Empty); }
    }
}
