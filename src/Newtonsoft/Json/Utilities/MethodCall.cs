/*
 * Delegate that calls a method on a target with arguments and returns its result.
 */
namespace Newtonsoft.Json.Utilities
{
    internal delegate TResult MethodCall<T, TResult>(T target, params object[] args);
}
