/*
 * Declares the typed-data contracts: buffers that report element type, size, unit and traits, unit
 * converters, and a family of operation descriptors (IOp*). Nearly every IOp interface adds one
 * capability to IDataTypeDescriptor<TData>, such as arithmetic, bitwise logic, bounds, rounding,
 * formatting or decomposition. A descriptor offers an operation by implementing the matching
 * interface, so one type can combine many of them. Conversions grade their loss through
 * ConversionResult, and the other Try members return success as a bool with the value in an out
 * parameter.
 */
namespace NationalInstruments.DataInfrastructure
{
	public interface IBuffer : IIndicateDisposed
	{
		/// <summary>
		/// The DataType, Size, Unit and Traits getters are marked AccessibleAfterDispose, unlike
		/// GetReadable and Slice.
		/// </summary>
		global::System.Type DataType { [AccessibleAfterDispose] get; }

		int Size { [AccessibleAfterDispose] get; }

		Unit Unit { [AccessibleAfterDispose] get; }

		TraitSet Traits { [AccessibleAfterDispose] get; }

		IBuffer GetReadable();

		/// <summary>
		/// The overloads with traitFilter take a Trait-to-Trait function in addition to the
		/// arguments of the plain form.
		/// </summary>
		IBuffer GetReadable(global::System.Func<Trait, Trait> traitFilter);

		/// <summary>
		/// Slice takes a start index and a length, not an end index; on a buffer of Size 10,
		/// Slice(4, 6) covers elements 4 through 9.
		/// </summary>
		IBuffer Slice(int startIndex, int length);

		IBuffer Slice(int startIndex, int length, global::System.Func<Trait, Trait> traitFilter);
	}

	/// <summary>
	/// Converts TData values between the From and To units in either direction; CanConvert and
	/// CanConvertBack report each direction separately, and each Try method returns success as a
	/// bool with the value in result.
	/// </summary>
	public interface IUnitConverter<TData>
	{
		Unit From { get; }

		Unit To { get; }

		bool CanConvert { get; }

		bool CanConvertBack { get; }

		bool TryConvert(TData value, out TData result);

		bool TryConvertBack(TData value, out TData result);
	}

	/// <summary>
	/// NonMonotonic is 0, so a default Monotonicity claims no ordering.
	/// </summary>
	public enum Monotonicity
	{
		NonMonotonic = 0,
		Increasing = 1,
		Decreasing = 2
	}

	/// <summary>
	/// Lists four relations between two scopes; Contains and ContainedBy are the same relation seen
	/// from opposite sides.
	/// </summary>
	public enum ScopeComparison
	{
		Equals = 0,
		Overlaps = 1,
		Contains = 2,
		ContainedBy = 3
	}

	/// <summary>
	/// The delegate form of the Try pattern: it returns success and writes the TResult through the
	/// out parameter.
	/// </summary>
	public delegate bool TryTransform<TData, TResult>(TData value, out TResult result);
}

namespace NationalInstruments.DataInfrastructure.Descriptors
{
	/// <summary>
	/// Grades a conversion from Lossless (0) upward; IOpConversion.TryConvert and
	/// IOpScalarMultiplication.TryMultiply return this value instead of a bool.
	/// </summary>
	public enum ConversionResult
	{
		Lossless = 0,
		LossOfPrecision = 1,
		LossOfRange = 2,
		LossOfIdentity = 3
	}

	/// <summary>
	/// Produces a TDelegate from one, two, three or any number of known type arguments;
	/// DisableCaching and Cache both return an IGenericMaker, so calls can be chained, and Cache
	/// takes a ready specialization with pairs of types.
	/// </summary>
	public interface IGenericMaker<TDelegate>
	{
		bool IsCaching { get; }

		global::System.Collections.ObjectModel.ReadOnlyCollection<global::System.Reflection.MemberInfo> Candidates { get; }

		IGenericMaker<TDelegate> DisableCaching();

		IGenericMaker<TDelegate> Cache(TDelegate specialization, params global::System.Tuple<global::System.Type, global::System.Type>[] expectedTypeArguments);

		TDelegate Make(global::System.Type knownTypeArgument);

		TDelegate Make(global::System.Type knownTypeArgument1, global::System.Type knownTypeArgument2);

		TDelegate Make(global::System.Type knownTypeArgument1, global::System.Type knownTypeArgument2, global::System.Type knownTypeArgument3);

		TDelegate Make(params global::System.Type[] knownTypeArguments);
	}

	/// <summary>
	/// IOpAddition and IOpSubtraction take a separate offset type, so a value and the distance
	/// between two values can have different types; Difference(left, right) returns that offset
	/// type.
	/// </summary>
	public interface IOpAddition<TData, TOffset> : IDataTypeDescriptor<TData>
	{
		TData Add(TData value, TOffset offset);
	}

	public interface IOpBitwise<TData> : IDataTypeDescriptor<TData>
	{
		int BitCount { get; }

		TData AllBits { get; }

		TData ShiftLeft(TData value, int amount);

		TData ShiftRight(TData value, int amount);

		TData Not(TData value);

		TData And(TData left, TData right);

		TData Or(TData left, TData right);

		TData Xor(TData left, TData right);
	}

	public interface IOpBounded<TData> : IDataTypeDescriptor<TData>
	{
		TData MinValue { get; }

		TData MaxValue { get; }
	}

	public interface IOpComparison<TData> : IDataTypeDescriptor<TData>
	{
		int Compare(TData left, TData right);

		bool IsDefined(TData value);

		bool IsInfinite(TData value);
	}

	public interface IOpContinuous<TData> : IDataTypeDescriptor<TData>
	{
		int MaximumRoundDigits { get; }

		TData Ceiling(TData value);

		TData Floor(TData value);

		TData Round(TData value);

		TData Round(TData value, int digits);

		TData Truncate(TData value);
	}

	/// <summary>
	/// Unlike the other IOp interfaces, IOpConversion has no IDataTypeDescriptor base; IOpFormat
	/// inherits it with string as the source type, which makes parsing a conversion from string to
	/// TData.
	/// </summary>
	public interface IOpConversion<TData, TResult>
	{
		ConversionResult TryConvert(TData value, out TResult result);
	}

	public interface IOpDigitPosition<TData> : IDataTypeDescriptor<TData>
	{
		int GetLargestIntegralDigitPosition(TData value);

		int GetLargestFractionalDigitPosition(TData value);
	}

	public interface IOpDivision<TData, TFactor> : IDataTypeDescriptor<TData>
	{
		TData Divide(TData value, TFactor factor);

		TFactor Remainder(TData value, TFactor factor);
	}

	/// <summary>
	/// Adds base-driven ToString, TryParse and Parse alongside the format-string members it
	/// inherits from IOpFormat.
	/// </summary>
	public interface IOpFormatInBase<TData> : IOpFormat<TData>
	{
		string ToString(TData value, int toBase, global::System.IFormatProvider formatProvider);

		bool TryParse(string input, int fromBase, global::System.IFormatProvider formatProvider, out TData result);

		TData Parse(string input, int fromBase, global::System.IFormatProvider formatProvider);
	}

	public interface IOpFormat<TData> : IDataTypeDescriptor<TData>, IOpConversion<string, TData>
	{
		string RoundTripFormat { get; }

		string ToString(TData value, string format, global::System.IFormatProvider formatProvider);

		bool TryParse(string input, string format, global::System.IFormatProvider formatProvider, out TData result);

		TData Parse(string input, string format, global::System.IFormatProvider formatProvider);
	}

	public interface IOpInfinity<TData> : IDataTypeDescriptor<TData>
	{
		TData Infinity { get; }
	}

	/// <summary>
	/// Adds Convert, which returns the result directly, next to the inherited TryConvert.
	/// </summary>
	public interface IOpLosslessConversion<TData, TResult> : IOpConversion<TData, TResult>
	{
		TResult Convert(TData value);
	}

	/// <summary>
	/// Works on a whole Buffer&lt;TData&gt;, splitting it into an IBuffer list and composing it
	/// back; IOpMultiSample does the same for one TData value, and both take a Trait that selects
	/// the option.
	/// </summary>
	public interface IOpMultiDimensional<TData> : IDataTypeDescriptor<TData>
	{
		TData GetDefaultValue();

		global::System.Collections.ObjectModel.ReadOnlyCollection<global::System.Type> GetDimensionDataTypes(TData value, Trait decomposeOption);

		global::System.Collections.Generic.IList<IBuffer> DecomposeValues(Buffer<TData> values, Trait decomposeOption);

		Buffer<TData> ComposeValues(global::System.Collections.Generic.IList<IBuffer> dimensionValues, Trait composeOption);
	}

	public interface IOpMultiSample<TData> : IDataTypeDescriptor<TData>
	{
		TData GetDefaultValue();

		global::System.Collections.ObjectModel.ReadOnlyCollection<global::System.Type> GetDimensionDataTypes(TData value, Trait decomposeOption);

		global::System.Collections.Generic.IList<IBuffer> Decompose(TData value, Trait decomposeOption);

		TData Compose(global::System.Collections.Generic.IList<IBuffer> dimensionValues, Trait composeOption);
	}

	public interface IOpMultiplication<TData, TFactor> : IDataTypeDescriptor<TData>
	{
		TData Multiply(TData value, TFactor factor);
	}

	public interface IOpNumeric<TData> : IDataTypeDescriptor<TData>
	{
		TData Zero { get; }

		TData One { get; }

		TData SmallestPositiveValue { get; }
	}

	/// <summary>
	/// Extends IOpMultiSample with an IValueObserver bound to one value and one decompose option.
	/// </summary>
	public interface IOpObservable<TData> : IOpMultiSample<TData>
	{
		IValueObserver<TData> GetValueObserver(TData value, Trait decomposeOption);
	}

	/// <summary>
	/// Logarithms and powers are kept in TLog; Base2, BaseE and Base10 are the bases to pass as
	/// logBase.
	/// </summary>
	public interface IOpPower<TData, TLog> : IDataTypeDescriptor<TData>
	{
		TLog Base2 { get; }

		TLog BaseE { get; }

		TLog Base10 { get; }

		TLog Logarithm(TLog logBase, TData value);

		TData Power(TLog logBase, TLog power);
	}

	public interface IOpRatio<TData> : IDataTypeDescriptor<TData>
	{
		double Ratio(TData left, TData right);
	}

	/// <summary>
	/// Scales by a double; Multiply returns the product, while TryMultiply reports through
	/// ConversionResult how much was lost.
	/// </summary>
	public interface IOpScalarMultiplication<TData> : IDataTypeDescriptor<TData>
	{
		TData Multiply(TData value, double factor);

		ConversionResult TryMultiply(TData value, double factor, out TData product);
	}

	public interface IOpSigned<TData> : IDataTypeDescriptor<TData>
	{
		TData NegativeOne { get; }

		int Sign(TData value);

		TData Negate(TData value);

		TData AbsoluteValue(TData value);
	}

	public interface IOpSubtraction<TData, TOffset> : IDataTypeDescriptor<TData>
	{
		TData Subtract(TData value, TOffset offset);

		TOffset Difference(TData left, TData right);
	}

	/// <summary>
	/// ObservedValue can be both read and set, and changes are announced through
	/// ObservedValueChanged; DecomposeOption is read-only.
	/// </summary>
	public interface IValueObserver<TData>
	{
		TData ObservedValue { get; set; }

		Trait DecomposeOption { get; }

		event global::System.EventHandler<ObservedValueChangedEventArgs> ObservedValueChanged;
	}
}
