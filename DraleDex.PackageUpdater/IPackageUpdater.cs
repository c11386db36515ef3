namespace DraleDex.PackageUpdater
{
    interface IPackageUpdater
    {
        void SearchForUpdate();
    }
}
