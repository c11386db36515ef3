/*
 * Turns a rejected script value into a RejectedException that carries its string form.
 */
using DraleDex.Common.Models.CoreChecker.Exception;
using Microsoft.ClearScript;

namespace DraleDex.CoreChecker.EnvironmentFunctionality;

public sealed class Catch
{
    public static Task<object> Handle(object obj)
    {
        throw new RejectedException(obj.ToString());
    }
}
