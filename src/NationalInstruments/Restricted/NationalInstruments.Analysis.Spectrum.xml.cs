/*
 * Loads one flat TData array that spans several channels and records, either with a single sample
 * count for all of them or with per-record index and length arrays. It also sets per-record start
 * frequencies and increments, and returns the data through GetData. The methods named
 * NoChangedEvent are paired with an explicit OnChanged(SpectrumChangeType).
 */
namespace NationalInstruments.Restricted
{
	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	public interface ISpectrumCollectionService<TData>
	{
		void LoadData(TData[] data, int channelCount, int recordCount, int sampleCount);

		void LoadData(TData[] data, int channelCount, int recordCount, int[] indexes, int[] lengths);
		
		void LoadDataNoChangedEvent(TData[] data, int channelCount, int recordCount, int sampleCount);

		void LoadDataNoChangedEvent(TData[] data, int channelCount, int recordCount, int[] indexes, int[] length);

		void SetStartFrequencyNoChangedEvent(double[] startFrequency);

		void SetFrequencyIncrementNoChangedEvent(double[] frequencyIncrement);

		void OnChanged(SpectrumChangeType changeType);

		TData[] GetData();
	}
}
