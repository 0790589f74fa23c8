/*
 * Pool that lends arrays of at least a given length and takes them back.
 */
namespace Newtonsoft.Json
{
    public interface IArrayPool<T>
    {
        T[] Rent(int minimumLength);
        void Return(T[] array);
    }
}
