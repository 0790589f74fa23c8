// Stand-in for National Instruments' libraries, which no package registry serves: bare
// declarations of the types that the excerpts in src/NationalInstruments name and do not hold,
// so that those excerpts compile. Nothing here does any work.
namespace NationalInstruments
{
	public sealed class AccessibleAfterDisposeAttribute : global::System.Attribute { }

	public enum WaveformChangeType { }

	public enum SpectrumChangeType { }

	public enum PrecisionDateTimeEpoch { }

	public class WaveformTiming { }

	public class PrecisionWaveformTiming { }

	public class WaveformChangedEventArgs<TData> : global::System.EventArgs { }

	public class DigitalWaveformChangedEventArgs : global::System.EventArgs { }
}

namespace NationalInstruments.Internal
{
	public interface CLManager : ICLManager { }
}

namespace NationalInstruments.Logging
{
	public abstract class NILoggerBase { }
}

namespace NationalInstruments.DataInfrastructure
{
	public class Unit { }

	public class Trait { }

	public class TraitSet { }

	public class Buffer<TData> { }

	public class ObservedValueChangedEventArgs : global::System.EventArgs { }
}

namespace NationalInstruments.DataInfrastructure.Descriptors
{
	public interface IDataTypeDescriptor<TData> { }
}

namespace NationalInstruments.VisaNS
{
	public enum EventType { }

	public class VisaEventArgs : global::System.EventArgs { }

	public class LastStatusNeedsUpdateEventArgs : global::System.EventArgs { }
}
