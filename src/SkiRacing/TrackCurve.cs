/*
 * Builds and queries a sampled model of a ski track. A spline is walked so that consecutive stored
 * points lie a fixed straight-line distance apart, and each point keeps the spline parameter at
 * which it was found. TrackCurveLoader first tries to deserialize such a curve with protobuf from
 * an asset bundle keyed by map name. Only in the Unity editor, and only when that fails, does it
 * sample a scene object and write the result under the project's Assets folder. TrackCurve then
 * converts between world positions, lengths along the track (sample index times spacing) and
 * stored spline parameters, called fractions here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using App.AssetBundles;
using b;
using GameServer;
using Persistence;

namespace SkiRacing
{
    /// <summary>
    /// Produces a TrackCurve for one map, from a serialized asset or, in the editor, from scene
    /// data; the caller reads Curve after Load returns true.
    /// </summary>
    public class TrackCurveLoader
    {
        /// <summary>
        /// File name shared by the bundle key read in LoadFromAsset and the file path written in
        /// SaveToAsset, both under Physic/&lt;map&gt;/.
        /// </summary>
        private const string TrackCurveFileName = "PhysicTrackCurve.bytes";
        private string mapName;
        /// <summary>
        /// Stays null until a load or build succeeds; a failed deserialization leaves it unchanged.
        /// </summary>
        public TrackCurve Curve = null;

        public TrackCurveLoader(string mapName)
        {
            this.mapName = mapName;
        }

        /// <summary>
        /// Returns true once Curve is set. Outside the editor a missing or unreadable asset is
        /// final. Inside the editor the scene object is sampled instead and, if that works, written
        /// out with SaveToAsset.
        /// </summary>
        public bool Load()
        {
            bool result = LoadFromAsset();
            if (!result)
            {
                if (Application.isEditor)
                {
                    // リソースファイルがないときだけ編集中のデータからリソースファイルを作成する
                    result = BuildFromScene();
                    if (result)
                        SaveToAsset();
                }
                else
                {
                    AppLog.Error("track curve deserialization failed!");
                    return false;
                }
            }
            return result;
        }

        /// <summary>
        /// Samples the spline on the scene object named TrackCurve at 1-unit spacing as an open
        /// curve, then removes the object. Returns false, leaving Curve untouched, when the object
        /// or its DSplineController is absent.
        /// </summary>
        private bool BuildFromScene()
        {
            GameObject gameObject = GameObject.Find("TrackCurve");
            if (gameObject == null)
            {
                AppLog.Error("could not find track curve");
                return false;
            }
            // Object.Destroy below only takes effect at the end of the frame, so the rename keeps
            // another GameObject.Find for TrackCurve in this frame from returning the same object.
            gameObject.name = "TrackSpline";

            DSplineController component = gameObject.GetComponent<DSplineController>();
            if (component == null)
            {
                AppLog.Error("could not find spline controller");
                return false;
            }
            // Start is run by hand here, before the TrackCurve constructor reads the controller's
            // SplineInterp.
            component.Start();
            // A spacing of 1 makes a length along the curve equal to a sample index, which
            // AdvanceLength relies on when it turns lengths into indices.
            Curve = new TrackCurve(component, 1f, false);
            UnityEngine.Object.Destroy(gameObject);
            AppLog.Log(LogCat.PHYSICS, "track curve length= " + Curve.TotalLength());
            return true;
        }

        /// <summary>
        /// Reads the TextAsset at Physic/&lt;map&gt;/PhysicTrackCurve.bytes from the asset bundles
        /// and deserializes it with protobuf. Success is judged only by Curve being non-null
        /// afterwards; exceptions from Deserialize are logged and swallowed. The timestamps split
        /// the logged time into fetch and deserialize parts.
        /// </summary>
        private bool LoadFromAsset()
        {
            double startTime = AppLog.GetTime();

            bool result = false;

            // リソースファイルの読み込み
            string key = "Physic/" + mapName + "/" + TrackCurveLoader.TrackCurveFileName;
            // The as-cast yields null both when the asset is missing and when it is not a
            // TextAsset, and both cases take the not-found branch.
            TextAsset textAsset = AssetBundleManager.FindAsset(key) as TextAsset;
            double loaded = AppLog.GetTime();
            if (textAsset != null)
            {
                using (MemoryStream memoryStream = new MemoryStream(textAsset.bytes))
                {
                    try
                    {
                        this.Curve = ProtoBuf.Serializer.Deserialize<TrackCurve>(memoryStream);
                    }
                    catch (Exception ex)
                    {
                        AppLog.Error(ex.Message);
                    }
                    memoryStream.Close();
                }
                if (this.Curve != null)
                {
                    double deserialized = AppLog.GetTime();
                    result = true;
                    AppLog.Error(LogCat.PHYSICS, "track curve loading done.");
                    AppLog.Log(LogCat.PHYSICS, "Load Times: ", null);
                    AppLog.Log(LogCat.PHYSICS, "GetAsset = " + (loaded-startTime), null);
                    AppLog.Log(LogCat.PHYSICS, "Deserialize = " + (deserialized-loaded), null);
                }
                else
                {
                    AppLog.Error(LogCat.PHYSICS, "track curve loading failed.");
                }
            }
            else
            {
                AppLog.Error(LogCat.PHYSICS, "track curve asset not found.");
            }
            return result;
        }

        /// <summary>
        /// Writes Curve in protobuf form under the project's Assets folder, creating or truncating
        /// the file. Serialization errors are logged, but a missing folder makes the FileStream
        /// constructor throw outside the try block. Load calls this only after BuildFromScene
        /// succeeds, so Curve is set.
        /// </summary>
        private void SaveToAsset()
        {
            AppLog.Error(LogCat.PHYSICS, "serializing track curve ...");

            using (FileStream fileStream = new FileStream("Assets/Physic/" + mapName + "/" + TrackCurveLoader.TrackCurveFileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                if (this.Curve != null)
                {
                    try
                    {
                        ProtoBuf.Serializer.Serialize<TrackCurve>(fileStream, this.Curve);
                        AppLog.Error(LogCat.PHYSICS, "serialized track curve");
                    }
                    catch (Exception ex)
                    {
                        AppLog.Error(ex.Message);
                    }
                }
                fileStream.Close();
            }
        }
    }

    /// <summary>
    /// A line in Line2d space kept as a normal and an offset, where Offset equals Dot(Normal, p)
    /// for any point p on it.
    /// </summary>
    public class DistancePlane
    {
        public Line2d Normal;

        public float Offset;

        public DistancePlane(DistancePlane other)
        {
            this.Normal = other.Normal;
            this.Offset = other.Offset;
        }

        public DistancePlane(Line2d normal, float offset)
        {
            this.Normal = normal;
            this.Offset = offset;
        }

        /// <summary>
        /// Builds the plane through point: if Dot(normal, point) is 3, Offset becomes 3 and point
        /// itself has distance 0.
        /// </summary>
        public DistancePlane(Line2d normal, Line2d point)
        {
            this.Normal = normal;
            this.Offset = Line2d.Dot(normal, point);
        }

        /// <summary>
        /// Signed distance, scaled by the length of Normal unless that is 1. With Offset 3, a point
        /// whose dot with Normal is 5 gives 2.
        /// </summary>
        public float Distance(Line2d point)
        {
            return Line2d.Dot(this.Normal, point) - this.Offset;
        }

        /// <summary>
        /// Reduces Distance to its sign, with 0 only for an exact zero and no tolerance.
        /// </summary>
        public int Side(Line2d point)
        {
            float distance = this.Distance(point);
            if (distance < 0f)
            {
                return -1;
            }
            if (distance > 0f)
            {
                return 1;
            }
            return 0;
        }
    }

    public class TrackCurveDefaults
    {
        public TrackCurveDefaults()
        {
        }
    }

    /// <summary>
    /// Serialized with protobuf through members 1 to 6. The spline reference is not one of them, so
    /// on a deserialized curve GetSpline returns null and SampleSpline cannot run.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class TrackCurve
    {
        /// <summary>
        /// Serialized through the property, which writes the backing isClosed field; closed curves
        /// wrap lengths and fractions into laps.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public bool IsClosed
        {
            get
            {
                return this.isClosed;
            }
            protected set
            {
                this.isClosed = value;
            }
        }

        /// <summary>
        /// Total length: (sample count - 1) * sampleSpacing plus the chord from the last sample to
        /// endPosition.
        /// </summary>
        [ProtoBuf.ProtoMember(2)]
        private float length;

        /// <summary>
        /// Ordered from parameter 0; sample i sits at length i * sampleSpacing.
        /// </summary>
        [ProtoBuf.ProtoMember(3)]
        private List<CurveSample> samples = new List<CurveSample>();

        [ProtoBuf.ProtoMember(4)]
        private PositionSample startTangent;

        /// <summary>
        /// Spline position at parameter 1. Queries treat it as a virtual sample at index
        /// samples.Count whose length is the total length rather than count * spacing.
        /// </summary>
        [ProtoBuf.ProtoMember(5)]
        private PositionSample endPosition;

        private DSplineController spline;

        /// <summary>
        /// Straight-line distance between consecutive samples; dividing a length by it gives a
        /// sample index and a fractional weight.
        /// </summary>
        [ProtoBuf.ProtoMember(6)]
        private float sampleSpacing;

        private bool isClosed;

        public TrackCurve()
        {
        }

        public TrackCurve(DSplineController spline, float sampleSpacing, bool isClosed)
        {
            this.IsClosed = isClosed;
            this.Build(spline, sampleSpacing);
        }

        public DSplineController GetSpline()
        {
            return this.spline;
        }

        /// <summary>
        /// Finds the nearest point on the curve by way of its length, then measures the straight
        /// distance to it. With ignoreHeight both the search and the final distance drop Y, giving
        /// a horizontal distance.
        /// </summary>
        public float DistanceTo(PositionSample position, bool ignoreHeight = false)
        {
            float curveLength = this.LengthFromPosition(position, ignoreHeight);
            PositionSample nearest = this.PositionAtLength(curveLength);
            PositionSample delta = nearest - position;
            if (ignoreHeight)
            {
                delta.Y = 0f;
            }
            return MathUtil.Sqrt(delta.X * delta.X + delta.Y * delta.Y + delta.Z * delta.Z);
        }

        public float TotalLength()
        {
            return this.length;
        }

        /// <summary>
        /// Maps a world position to a length along the curve in two passes: a coarse scan of every
        /// 100th sample plus endPosition, then a full scan of samples within 99 indices of the
        /// coarse winner. The chosen sample is refined by projecting the offset onto the chord
        /// behind or ahead of it. On closed curves one lap is added or removed to bring the result
        /// into 0..length.
        /// </summary>
        public float LengthFromPosition(PositionSample position, bool ignoreHeight = false)
        {
            int step = 100;
            int nearestIndex = -1;
            float nearestDistance = float.MaxValue;
            int count = this.samples.Count;
            for (int i = 0; i < count; i += step)
            {
                PositionSample samplePosition = this.samples[i].Position;
                float distance = this.SquaredDistance(samplePosition, position, ignoreHeight);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearestIndex = i;
                }
                else if (i == 0)
                {
                    AppLog.Error("GetLengthFromPosition i==0");
                    return 0f;
                }
            }
            // Happens when samples is empty, since the coarse loop never runs.
            if (nearestIndex < 0)
            {
                AppLog.Error("GetLengthFromPosition nearestIdx<0");
                return 0f;
            }
            // endPosition competes as index count, standing for the end of the curve.
            float endDistance = this.SquaredDistance(this.endPosition, position, ignoreHeight);
            if (endDistance < nearestDistance)
            {
                nearestDistance = endDistance;
                nearestIndex = count;
            }
            // Example with 350 samples and coarse winner 200: the fine scan runs from 101 to 299,
            // since 100 and 300 were already compared in the coarse pass.
            int rangeStart = nearestIndex - step + 1;
            if (rangeStart < 0)
            {
                rangeStart = 0;
            }
            int rangeEnd = nearestIndex + step;
            if (rangeEnd > count)
            {
                rangeEnd = count;
            }
            if (rangeStart < 0)
            {
                rangeStart = 0;
            }
            for (int i = rangeStart; i < rangeEnd; i++)
            {
                if (i == count)
                {
                    float distance = this.SquaredDistance(this.endPosition, position, ignoreHeight);
                    if (distance < nearestDistance)
                    {
                        nearestIndex = count;
                    }
                }
                else
                {
                    PositionSample samplePosition = this.samples[i].Position;
                    float distance = this.SquaredDistance(samplePosition, position, ignoreHeight);
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestIndex = i;
                    }
                }
            }
            // Length at the chosen sample before refinement; the end index overrides it with the
            // total length below.
            float baseLength = nearestIndex * this.sampleSpacing;
            PositionSample nearestPoint = (nearestIndex != count) ? this.samples[nearestIndex].Position : this.endPosition;
            PositionSample previousDirection;
            if (nearestIndex == 0)
            {
                previousDirection = this.startTangent;
            }
            else
            {
                CurveSample previous = this.samples[nearestIndex - 1];
                previousDirection = previous.Position - nearestPoint;
            }
            PositionSample nextDirection;
            // At the end there is no forward chord, so the backward one is mirrored.
            if (nearestIndex == count)
            {
                nextDirection = previousDirection * -1f;
                baseLength = this.length;
            }
            else if (nearestIndex == count - 1)
            {
                nextDirection = this.endPosition - nearestPoint;
            }
            else
            {
                nextDirection = this.samples[nearestIndex + 1].Position - nearestPoint;
            }
            // At the first sample the backward direction becomes the mirrored forward chord,
            // replacing startTangent.
            if (nearestIndex == 0)
            {
                previousDirection = nextDirection * -1f;
            }
            PositionSample offset = position - nearestPoint;
            float backProjection;
            float forwardProjection;
            // With ignoreHeight the projections use only X and Z, matching the horizontal
            // nearest-sample search.
            if (ignoreHeight)
            {
                backProjection = (previousDirection.X * offset.X + previousDirection.Z * offset.Z) / MathUtil.Sqrt(previousDirection.X * previousDirection.X + previousDirection.Z * previousDirection.Z);
                forwardProjection = (nextDirection.X * offset.X + nextDirection.Z * offset.Z) / MathUtil.Sqrt(nextDirection.X * nextDirection.X + nextDirection.Z * nextDirection.Z);
            }
            else
            {
                backProjection = PositionSample.Dot(previousDirection, offset) / previousDirection.Length();
                forwardProjection = PositionSample.Dot(nextDirection, offset) / nextDirection.Length();
            }
            float result;
            // A positive backward projection puts the point behind the sample, so it is
            // subtracted; otherwise the forward projection is added. With spacing 1, nearest index
            // 10 and a point 0.3 ahead along the next chord, the backward projection is negative
            // and the result is 10.3.
            if (backProjection > 0f)
            {
                result = baseLength - backProjection;
            }
            else
            {
                result = baseLength + forwardProjection;
            }
            if (this.IsClosed)
            {
                if (result < 0f)
                {
                    result += this.length;
                }
                if (result >= this.length)
                {
                    result -= this.length;
                }
            }
            return result;
        }

        /// <summary>
        /// Converts a spline parameter, the value stored as ArcLength in each sample, into a length
        /// along the curve. Open curves clamp at 0 and length. Closed curves count the integer part
        /// as whole laps, and a negative remainder is shifted up by 1 and mirrored as length minus
        /// the found length. Returns 0 with fewer than two samples.
        /// </summary>
        public float ArcLengthAt(float fraction)
        {
            if (this.samples.Count < 2)
            {
                return 0f;
            }
            int laps = 0;
            bool reversed = false;
            if (!this.IsClosed)
            {
                if (fraction <= 0f)
                {
                    return 0f;
                }
                if (fraction >= 1f)
                {
                    return this.length;
                }
            }
            else
            {
                // Example on a closed curve: 2.4 gives 2 laps and remainder 0.4, so the result is
                // 2 * length plus the length at parameter 0.4. The cast truncates toward zero, so
                // -1.25 gives laps -1 and remainder -0.25, which become laps 1 and 0.75.
                laps = (int)fraction;
                fraction -= laps;
                if (fraction < 0f)
                {
                    reversed = true;
                    laps = -laps;
                    fraction += 1f;
                }
            }
            int low = 0;
            int high = this.samples.Count - 1;
            // Binary search narrowing low and high to adjacent samples whose parameters bracket
            // the fraction.
            while (high - low > 1)
            {
                int middle = (low + high) / 2;
                CurveSample sample = this.samples[middle];
                float arcLength = sample.ArcLength;
                if (arcLength < fraction)
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }
            int index = low;
            CurveSample highSample = this.samples[high];
            // The fraction lies beyond the last sample's parameter, so the tail toward endPosition
            // is used.
            if (highSample.ArcLength < fraction)
            {
                index = high;
            }
            float segmentLength;
            if (index == this.samples.Count - 1)
            {
                // Blends from the last sample's length to the total length as the parameter runs
                // from that sample's value to 1.
                float lastWeight = (fraction - this.samples[index].ArcLength) / (1f - this.samples[index].ArcLength);
                segmentLength = (1f - lastWeight) * index * this.sampleSpacing + lastWeight * this.length;
            }
            else
            {
                // Linear in the parameter between two samples: with spacing 1 and parameters 0.40
                // at index 4 and 0.50 at index 5, fraction 0.43 gives weight 0.3 and length 4.3.
                float weight = (fraction - this.samples[index].ArcLength) / (this.samples[index + 1].ArcLength - this.samples[index].ArcLength);
                segmentLength = ((1f - weight) * index + weight * (index + 1)) * this.sampleSpacing;
            }
            if (reversed)
            {
                segmentLength = this.length - segmentLength;
            }
            float result = laps * this.length + segmentLength;
            // Values above length are expected only from whole laps on closed curves.
            if (result > this.length)
            {
                AppLog.Assert(this.IsClosed, "result > mCurveLength on open spline");
            }
            return result;
        }

        /// <summary>
        /// Like LengthFromPosition, but searches only the samples from fromLength through toLength.
        /// Lengths are used directly as sample indices, which matches the curve only with a spacing
        /// of 1. A toLength below fromLength adds one full length to the span, so the window runs
        /// across the start of a closed curve. position is read but not written.
        /// </summary>
        public float AdvanceLength(ref PositionSample position, float fromLength, float toLength, bool ignoreHeight = false)
        {
            float span = toLength - fromLength;
            if (span < 0f)
            {
                span += this.length;
            }
            int count = this.samples.Count;
            int nearestIndex = -1;
            float nearestDistance = float.MaxValue;
            for (int i = 0; i <= (int)span; i++)
            {
                // Index count stands for endPosition and larger indices wrap by modulo. With 500
                // samples, length 500.4, fromLength 498.6 and toLength 3.2, span is 5.0, so
                // indices 498, 499, 500 (the end), 1, 2 and 3 are checked.
                int rawIndex = (int)fromLength + i;
                float distance;
                int index;
                if (rawIndex == count)
                {
                    index = rawIndex;
                    distance = this.SquaredDistance(this.endPosition, position, ignoreHeight);
                }
                else
                {
                    index = rawIndex % count;
                    PositionSample samplePosition = this.samples[index].Position;
                    distance = this.SquaredDistance(samplePosition, position, ignoreHeight);
                }
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearestIndex = index;
                }
            }
            // From here the chosen index is refined exactly as in LengthFromPosition: projection
            // onto the chord behind or ahead, then a one-lap wrap on closed curves.
            float baseLength = nearestIndex * this.sampleSpacing;
            PositionSample nearestPoint = (nearestIndex != count) ? this.samples[nearestIndex].Position : this.endPosition;
            PositionSample previousDirection;
            if (nearestIndex == 0)
            {
                previousDirection = this.startTangent;
            }
            else
            {
                CurveSample previous = this.samples[nearestIndex - 1];
                previousDirection = previous.Position - nearestPoint;
            }
            PositionSample nextDirection;
            if (nearestIndex == count)
            {
                nextDirection = previousDirection * -1f;
                baseLength = this.length;
            }
            else if (nearestIndex == count - 1)
            {
                nextDirection = this.endPosition - nearestPoint;
            }
            else
            {
                nextDirection = this.samples[nearestIndex + 1].Position - nearestPoint;
            }
            if (nearestIndex == 0)
            {
                previousDirection = nextDirection * -1f;
            }
            PositionSample offset = position - nearestPoint;
            float backProjection;
            float forwardProjection;
            if (ignoreHeight)
            {
                backProjection = (previousDirection.X * offset.X + previousDirection.Z * offset.Z) / MathUtil.Sqrt(previousDirection.X * previousDirection.X + previousDirection.Z * previousDirection.Z);
                forwardProjection = (nextDirection.X * offset.X + nextDirection.Z * offset.Z) / MathUtil.Sqrt(nextDirection.X * nextDirection.X + nextDirection.Z * nextDirection.Z);
            }
            else
            {
                backProjection = PositionSample.Dot(previousDirection, offset) / previousDirection.Length();
                forwardProjection = PositionSample.Dot(nextDirection, offset) / nextDirection.Length();
            }
            float result;
            if (backProjection > 0f)
            {
                result = baseLength - backProjection;
            }
            else
            {
                result = baseLength + forwardProjection;
            }
            if (this.IsClosed)
            {
                if (result < 0f)
                {
                    result += this.length;
                }
                if (result >= this.length)
                {
                    result -= this.length;
                }
            }
            return result;
        }

        /// <summary>
        /// Divides by sampleSpacing to get a sample index and weight, then interpolates linearly;
        /// with spacing 1, 12.25 blends samples 12 and 13 with weight 0.25. Lengths below 0 return
        /// the first sample and lengths at or past the total return endPosition, so nothing wraps
        /// here.
        /// </summary>
        public PositionSample PositionAtLength(float curveLength)
        {
            if (curveLength < 0f)
            {
                CurveSample first = this.samples[0];
                return first.Position;
            }
            if (curveLength >= this.length)
            {
                return this.endPosition;
            }
            float scaled = curveLength / this.sampleSpacing;
            int index = (int)scaled;
            float weight = scaled - index;
            // The last sample has no successor in the list, so it blends toward endPosition.
            if (index == this.samples.Count - 1)
            {
                return (1f - weight) * this.samples[index].Position + weight * this.endPosition;
            }
            return (1f - weight) * this.samples[index].Position + weight * this.samples[index + 1].Position;
        }

        /// <summary>
        /// Parameter to length to position; laps from ArcLengthAt on closed curves exceed length
        /// and so clamp to endPosition.
        /// </summary>
        public PositionSample PositionAtFraction(float fraction)
        {
            return this.PositionAtLength(this.ArcLengthAt(fraction));
        }

        /// <summary>
        /// Unit direction of the curve at a spline parameter; returns false and a zero tangent with
        /// fewer than two samples. The same binary search picks a segment, clamped so index + 1
        /// exists. Segments with index above 2 and below count - 3 blend their chord with a
        /// neighbouring chord, others use the plain chord. The fraction is not wrapped, so
        /// out-of-range values land on the first or last segment.
        /// </summary>
        public bool TangentAt(out PositionSample tangent, float fraction)
        {
            if (this.samples.Count < 2)
            {
                tangent = PositionSample.Zero;
                return false;
            }
            int low = 0;
            int high = this.samples.Count - 1;
            while (high - low > 1)
            {
                int middle = (int)((low + high) / 2f);
                CurveSample sample = this.samples[middle];
                float arcLength = sample.ArcLength;
                if (arcLength < fraction)
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }
            int index = low;
            if (index == this.samples.Count - 1)
            {
                index--;
            }
            // The weight is 0 at the segment's parameter midpoint and grows toward each end, using
            // the previous chord before the midpoint and the next one after it, so the tangent is
            // continuous across segment boundaries. With equal spans of 0.01, a fraction three
            // quarters into the segment is 0.0025 past the midpoint over a span of 0.01, giving
            // weight 0.25.
            if (index > 2 && index < this.samples.Count - 3)
            {
                CurveSample next = this.samples[index + 1];
                float blendSpan = next.ArcLength - this.samples[index].ArcLength;
                float blendOffset = fraction - this.samples[index].ArcLength;
                tangent = this.samples[index + 1].Position - this.samples[index].Position;
                blendSpan /= 2f;
                PositionSample neighbourDirection;
                if (blendOffset >= blendSpan)
                {
                    blendOffset -= blendSpan;
                    CurveSample afterNext = this.samples[index + 2];
                    neighbourDirection = afterNext.Position - this.samples[index + 1].Position;
                    blendSpan += (this.samples[index + 2].ArcLength - this.samples[index + 1].ArcLength) / 2f;
                }
                else
                {
                    CurveSample current = this.samples[index];
                    neighbourDirection = current.Position - this.samples[index - 1].Position;
                    blendOffset = blendSpan - blendOffset;
                    blendSpan += (this.samples[index].ArcLength - this.samples[index - 1].ArcLength) / 2f;
                }
                float weight = blendOffset / blendSpan;
                tangent = (1f - weight) * tangent + weight * neighbourDirection;
            }
            else
            {
                tangent = this.samples[index + 1].Position - this.samples[index].Position;
            }
            tangent.Normalize();
            return true;
        }

        /// <summary>
        /// Converts a length along the curve into a spline parameter by interpolating the stored
        /// parameters of the samples around it. Open curves pass out-of-range values through in
        /// length units: the raw length below 0, and 1 plus the overshoot past the end. Closed
        /// curves strip whole laps and add them back, mirroring negative lengths. Returns 0 with
        /// fewer than two samples.
        /// </summary>
        public float FractionAtLength(float curveLength)
        {
            if (this.samples.Count < 2)
            {
                return 0f;
            }
            bool reversed = false;
            int laps = 0;
            if (!this.IsClosed)
            {
                if (curveLength < 0f)
                {
                    return curveLength;
                }
                if (curveLength > this.length)
                {
                    return 1f + curveLength - this.length;
                }
            }
            else
            {
                if (curveLength < 0f)
                {
                    reversed = true;
                    curveLength = -curveLength;
                }
                // Example with length 400: 950 leaves 150 after two laps, so the result is the
                // parameter at 150 plus 2. For -950 the mirrored remainder is 250, and with its
                // parameter p the result is -(3 - p).
                while (curveLength > this.length)
                {
                    curveLength -= this.length;
                    laps++;
                }
                if (reversed)
                {
                    curveLength = this.length - curveLength;
                }
            }
            float scaled = curveLength / this.sampleSpacing;
            int index = (int)scaled;
            // A length past the last sample's index returns the end parameter 1 directly.
            if (index >= this.samples.Count)
            {
                return 1f;
            }
            float weight = scaled - index;
            // The last sample's parameter is blended toward 1, the parameter of endPosition.
            if (index >= this.samples.Count - 1)
            {
                CurveSample last = this.samples[index];
                return last.ArcLength * (1f - weight) + weight;
            }
            CurveSample sample = this.samples[index];
            float result = sample.ArcLength * (1f - weight) + this.samples[index + 1].ArcLength * weight;
            if (reversed)
            {
                result = -(laps + 1f - result);
            }
            else
            {
                result += laps;
            }
            return result;
        }

        /// <summary>
        /// Position to length to parameter, keeping the out-of-range encoding that FractionAtLength
        /// uses for open curves.
        /// </summary>
        public float FractionOf(PositionSample position, bool ignoreHeight = false)
        {
            float curveLength = this.LengthFromPosition(position, ignoreHeight);
            if (curveLength < 0f)
            {
                return curveLength;
            }
            if (curveLength > this.length)
            {
                return 1f + curveLength - this.length;
            }
            return this.FractionAtLength(curveLength);
        }

        /// <summary>
        /// Evaluates the spline at a parameter and discards the rotation; needs the spline stored
        /// by Build.
        /// </summary>
        private PositionSample SampleSpline(float time)
        {
            PositionSample result = PositionSample.Zero;
            Float4 rotation = default(Float4);
            this.spline.SplineInterp.GetPositionAndRotation(time, ref result, ref rotation);
            return result;
        }

        /// <summary>
        /// Squared distances order candidates the same way as distances without a square root;
        /// ignoreHeight drops Y for a horizontal comparison.
        /// </summary>
        private float SquaredDistance(PositionSample from, PositionSample to, bool ignoreHeight)
        {
            PositionSample delta = to - from;
            float result;
            if (ignoreHeight)
            {
                result = delta.X * delta.X + delta.Z * delta.Z;
            }
            else
            {
                result = delta.LengthSquared();
            }
            return result;
        }

        /// <summary>
        /// Walks the spline parameter from 0 to 1, placing each new sample where the straight-line
        /// distance from the previous sample equals sampleSpacing. Each step widens a bracket in
        /// timeStep increments until the chord reaches the spacing or the parameter reaches 1, then
        /// bisects it to a width below 1e-5. The parameter found is stored as the sample's
        /// ArcLength, which the fraction queries interpolate.
        /// </summary>
        private void Build(DSplineController spline, float sampleSpacing)
        {
            this.spline = spline;
            DSplineInterpolator splineInterp = spline.SplineInterp;
            this.sampleSpacing = sampleSpacing;
            this.startTangent = splineInterp.GetTangent(0f);
            float timeStep = 0.25f / splineInterp.GetLength();
            float time = 0f;
            float spacingSquared = sampleSpacing * sampleSpacing;
            // The first sample is spline node 0 at parameter 0.
            PositionSample lastPosition = splineInterp.GetNode(0);
            CurveSample first;
            first.Position = lastPosition;
            first.ArcLength = 0f;
            this.samples.Add(first);
            while (time < 1f)
            {
                float lower = 0f;
                float upper = timeStep;
                // lower stays at 0 while upper grows, so the bisection below searches the whole
                // bracket.
                while (time + upper < 1f)
                {
                    PositionSample probe = this.SampleSpline(time + upper);
                    PositionSample delta = probe - lastPosition;
                    float distance = delta.LengthSquared();
                    if (distance < spacingSquared)
                    {
                        upper += timeStep;
                    }
                    else
                    {
                        break;
                    }
                }
                // Near the end the bracket is cut at parameter 1; if the end is already closer
                // than one spacing, sampling stops and that stretch is covered by endPosition and
                // the length formula.
                if (time + upper > 1f)
                {
                    upper = 1f - time;
                    PositionSample remaining = this.SampleSpline(1f) - lastPosition;
                    if (remaining.LengthSquared() < spacingSquared)
                    {
                        break;
                    }
                }
                // Probes farther than the spacing pull upper in, others push lower out, converging
                // on the parameter where the chord equals the spacing.
                float middle;
                while (true)
                {
                    middle = (lower + upper) / 2f;
                    if (upper - lower < 1E-05)
                    {
                        break;
                    }
                    float probeTime = time + middle;
                    if (probeTime > 1f)
                    {
                        AppLog.Error("temptime > 1");
                    }
                    PositionSample probe = this.SampleSpline(probeTime);
                    PositionSample delta = probe - lastPosition;
                    float distance = delta.LengthSquared();
                    if (distance > spacingSquared)
                    {
                        upper = middle;
                    }
                    else
                    {
                        lower = middle;
                    }
                }
                time += middle;
                lastPosition = this.SampleSpline(time);
                CurveSample sample;
                sample.Position = lastPosition;
                sample.ArcLength = time;
                this.samples.Add(sample);
            }
            this.endPosition = this.SampleSpline(1f);
            // Example with spacing 1: 300 samples and 0.6 from the last sample to the end give
            // length 299.6.
            this.length = (this.samples.Count - 1) * sampleSpacing + (this.endPosition - lastPosition).Length();
        }

        /// <summary>
        /// One stored point: its world position and the spline parameter in 0..1 at which it was
        /// sampled.
        /// </summary>
        [ProtoBuf.ProtoContract]
        private struct CurveSample
        {
            [ProtoBuf.ProtoMember(1)]
            public PositionSample Position;

            [ProtoBuf.ProtoMember(2)]
            public float ArcLength;
        }
    }
}
