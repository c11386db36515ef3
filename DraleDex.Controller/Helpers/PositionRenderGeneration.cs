/*
 * Stamps each position render with a generation number so that late results can be recognised as
 * stale. Begin and Invalidate both advance the shared counter, so any earlier context stops
 * matching.
 */
using System.Threading;
using DraleDex.Controller.Models;

namespace DraleDex.Controller.Helpers;

internal sealed class PositionRenderGeneration
{
    private long _currentGeneration;

    internal PositionRenderContext Begin(CurrentApplication application)
    {
        return new PositionRenderContext(
            Interlocked.Increment(ref _currentGeneration),
            application);
    }

    internal void Invalidate()
    {
        Interlocked.Increment(ref _currentGeneration);
    }

    internal bool IsCurrent(PositionRenderContext context, CurrentApplication currentApplication)
    {
        // A context stays current only if no Begin or Invalidate has run since it was created and
        // the application is the very same object instance.
        return context.Generation == Volatile.Read(ref _currentGeneration) &&
               ReferenceEquals(context.Application, currentApplication);
    }
}

internal readonly record struct PositionRenderContext(
    long Generation,
    CurrentApplication Application);
