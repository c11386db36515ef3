using System.Collections.Generic;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Models;

namespace Galvavio.Extensions
{
    public class ExtensionManagerImpl : IExtensionManager
    {
        private readonly IBrandSpecificConstants _brandSpecificConstants;

        private readonly WebExtensionHelper _webExtensionHelper;
        private readonly WordExtensionHelper _wordExtensionHelper;

        public ExtensionManagerImpl(
            IBrandSpecificConstants brandSpecificConstants,
            WebExtensionHelper webExtensionHelper,
            WordExtensionHelper wordExtensionHelper)
        {
            _brandSpecificConstants = brandSpecificConstants;
            _webExtensionHelper = webExtensionHelper;
            _wordExtensionHelper = wordExtensionHelper;
        }

        public void InstallChromeExtension()
        {
            _webExtensionHelper.RegisterChromeExtension(_brandSpecificConstants.ChromeExtensionId);
        }

        public void InstallEdgeExtension()
        {
            _webExtensionHelper.RegisterEdgeExtension(_brandSpecificConstants.EdgeExtensionId);
        }

        public void InstallWordExtension()
        {
            _wordExtensionHelper.RegisterWordExtension(
                _brandSpecificConstants.WordExtensionName,
                _brandSpecificConstants.WordExtensionId);
        }

        public void ForceChromeExtension()
        {
            _webExtensionHelper.SetChromeExtensionPolicy(_brandSpecificConstants.ChromeExtensionId);
        }

        public void ForceEdgeExtension()
        {
            _webExtensionHelper.SetEdgeExtensionPolicy(_brandSpecificConstants.EdgeExtensionId);
        }

        public void RemoveChromeExtension()
        {
            _webExtensionHelper.RemoveChromeExtensionPolicy(_brandSpecificConstants.ChromeExtensionId);
        }

        public void RemoveEdgeExtension()
        {
            _webExtensionHelper.RemoveEdgeExtensionPolicy(_brandSpecificConstants.EdgeExtensionId);
        }

        public List<BrowserExtensionStatus> GetChromeExtensionStatus(string extensionId)
        {
            return _webExtensionHelper.GetBrowserExtensionDataById(extensionId, BrowserName.Chrome);
        }

        public List<BrowserExtensionStatus> GetEdgeExtensionStatus(string extensionId)
        {
            return _webExtensionHelper.GetBrowserExtensionDataById(extensionId, BrowserName.Edge);
        }
    }
}
