/*
 * Declares one parameterless callback, OnIdle, that every implementing listener must supply.
 */
namespace DraleDex.Threading;

public interface IWorkerThreadListener
{
    void OnIdle();
}
