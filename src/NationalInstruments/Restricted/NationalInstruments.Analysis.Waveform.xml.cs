/*
 * Service interfaces behind the waveform types. Collection services load many channels and records
 * from one flat array. Single-waveform services load one sample array or a range of it and manage
 * a backing buffer, and the digital service loads a two-dimensional DigitalState array. Each
 * family pairs LoadData with a NoChangedEvent form and separate timing setters, and exposes
 * OnChanged so a caller can raise the change itself. The file also holds the DigitalChangeType
 * flags, fixed property-name keys, and two small type-level hooks.
 */
namespace NationalInstruments.Restricted
{
	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	public interface IAnalogWaveformCollectionService<TData>
	{
		/// <summary>
		/// With the sampleCount overload every waveform shares one length; the indexes and lengths
		/// arrays instead give each waveform its own start and length within data.
		/// </summary>
		void LoadData(TData[] data, int channelCount, int recordCount, int sampleCount);

		void LoadData(TData[] data, int channelCount, int recordCount, int[] indexes, int[] lengths);
		
		void LoadDataNoChangedEvent(TData[] data, int channelCount, int recordCount, int sampleCount);

		void LoadDataNoChangedEvent(TData[] data, int channelCount, int recordCount, int[] indexes, int[] length);

		/// <summary>
		/// Timing has two overloads, WaveformTiming and PrecisionWaveformTiming, each taking an
		/// array; the complex collection service accepts only the precision form.
		/// </summary>
		void SetTimingNoChangedEvent(WaveformTiming[] timings);

		void SetTimingNoChangedEvent(PrecisionWaveformTiming[] timings);

		void OnChanged(WaveformChangeType changeType);

		TData[] GetData();
	}

	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	public interface IComplexWaveformCollectionService<TData>
	{
		void LoadData(TData[] data, int channelCount, int recordCount, int sampleCount);

		void LoadData(TData[] data, int channelCount, int recordCount, int[] indexes, int[] lengths);
		
		void LoadDataNoChangedEvent(TData[] data, int channelCount, int recordCount, int sampleCount);

		void LoadDataNoChangedEvent(TData[] data, int channelCount, int recordCount, int[] indexes, int[] length);

		void SetTimingNoChangedEvent(PrecisionWaveformTiming[] timings);

		void OnChanged(WaveformChangeType changeType);

		TData[] GetData();
	}

	/// <summary>
	/// Adds buffer handling to the load methods: RequestBuffer takes a requested size and returns
	/// an ArraySegment, GetBuffer returns an ArraySegment without arguments, and Capacity reports a
	/// size.
	/// </summary>
	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	public interface IAnalogWaveformService2<TData>
	{
		void LoadData(TData[] data);

		void LoadData(TData[] data, int sampleIndex, int sampleCount);

		void LoadDataNoChangedEvent(TData[] data);

		void LoadDataNoChangedEvent(TData[] data, int sampleIndex, int sampleCount);

		void SetTimingNoChangedEvent(WaveformTiming timing);

		void SetTimingNoChangedEvent(PrecisionWaveformTiming timing);

		global::System.ArraySegment<TData> RequestBuffer(int requestedSize);

		global::System.ArraySegment<TData> GetBuffer();

		int Capacity { get; }

		/// <summary>
		/// Changed carries WaveformChangedEventArgs&lt;TData&gt;; OnChanged accepts either a sample
		/// range with a change type or args that are already built.
		/// </summary>
		event global::System.EventHandler<WaveformChangedEventArgs<TData>> Changed;

		void OnChanged(int sampleIndex, int sampleCount, WaveformChangeType changeType);

		void OnChanged(WaveformChangedEventArgs<TData> e);

		void InvalidateData();
	}

	/// <summary>
	/// Mirrors IAnalogWaveformService2 except that timing is set only as PrecisionWaveformTiming.
	/// </summary>
	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	public interface IComplexWaveformService2<TData>
	{
		void LoadData(TData[] data);

		void LoadData(TData[] data, int sampleIndex, int sampleCount);

		void LoadDataNoChangedEvent(TData[] data);

		void LoadDataNoChangedEvent(TData[] data, int sampleIndex, int sampleCount);

		void SetTimingNoChangedEvent(PrecisionWaveformTiming timing);

		global::System.ArraySegment<TData> RequestBuffer(int requestedSize);

		global::System.ArraySegment<TData> GetBuffer();

		int Capacity { get; }

		event global::System.EventHandler<WaveformChangedEventArgs<TData>> Changed;

		void OnChanged(int sampleIndex, int sampleCount, WaveformChangeType changeType);

		void OnChanged(WaveformChangedEventArgs<TData> e);

		void InvalidateData();
	}

	/// <summary>
	/// These take one TData rather than an array; the non-generic IAnalogWaveformService takes an
	/// untyped Array together with its element Type.
	/// </summary>
	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	public interface IAnalogWaveformService<TData>
	{
		void LoadData(TData data);

		void LoadData(TData data, int sampleIndex, int sampleCount);
	}

	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	public interface IComplexWaveformService<TData>
	{
		void LoadData(TData data);

		void LoadData(TData data, int sampleIndex, int sampleCount);
	}

	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	public interface IAnalogWaveformService
	{
		void LoadData(global::System.Array data, global::System.Type sampleType);

		void LoadData(global::System.Array data, global::System.Type sampleType, int sampleIndex, int sampleCount);
	}

	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	public delegate void DigitalWaveformChangedEventHandler(object sender, DigitalWaveformChangedEventArgs e);

	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	public interface IDigitalWaveformService
	{
		/// <summary>
		/// DigitalState is byte-backed, so each element of this rank-2 array is one byte.
		/// </summary>
		void LoadData(global::NationalInstruments.DigitalState[,] data);

		void LoadDataNoChangedEvent(global::NationalInstruments.DigitalState[,] data);

		global::NationalInstruments.DigitalState[,] GetData();

		event global::NationalInstruments.Restricted.DigitalWaveformChangedEventHandler Changed;

		void SetTimingNoChangedEvent(WaveformTiming timing);

		void SetTimingNoChangedEvent(PrecisionWaveformTiming timing);

		void OnChanged(DigitalWaveformChangedEventArgs e);

		void InvalidateData();
	}

	/// <summary>
	/// Bit flags: Data is 1, Timing is 2, Label is 4 and All is 7, so a data-and-label change is 5,
	/// and (value &amp; Timing) != 0 tests for a timing change.
	/// </summary>
	[global::System.Flags]
	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	public enum DigitalChangeType
	{
		Data = 1 << 0,
		Timing = 1 << 1,
		Label = 1 << 2,
		All = Data | Timing | Label
	}

	/// <summary>
	/// Splits a timestamp, relative to a chosen epoch, into whole seconds as a long and fractional
	/// ticks as a ulong; ulong is not CLS-compliant, which the attribute declares.
	/// </summary>
	[global::System.CLSCompliant(false)]
	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	public interface IPrecisionDateTimeService
	{
		long GetWholeSecondsByEpoch(PrecisionDateTimeEpoch epoch);

		ulong GetFractionalSecondTicksByEpoch(PrecisionDateTimeEpoch epoch);
	}

	/// <summary>
	/// These are const, so compiled callers embed the string values; a changed value reaches a
	/// caller only after the caller is rebuilt.
	/// </summary>
	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	public static class ExtendedPropertyKeys
	{
		public const string ChannelName = "NI_ChannelName";
		public const string SignalNames = "NI_LineNames";
		public const string UnitDescription = "NI_UnitDescription";
	}

	/// <summary>
	/// A Type which will convert itself to one of its inner types.
	/// </summary>
	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	public interface IConvertibleType
	{
		/// <summary>
		/// CanConvertTo answers for each target Type; ConvertTo returns object, so callers cast the
		/// result.
		/// </summary>
		bool CanConvertTo(global::System.Type targetType);

		object ConvertTo(global::System.Type targetType);
	}

	/// <summary>
	/// Exposes only a Type, through LicenseType.
	/// </summary>
	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	public interface IProxyLicenser
	{
		global::System.Type LicenseType { get; }
	}
}
