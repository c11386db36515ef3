using DraleDex.Common.Models.InterProductCommunication;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galvavio.ProductStateManager
{
    /// <summary>
    /// Authoritative source of truth for per-product connection and installation state.
    /// </summary>
    public interface IProductStateManager : IDisposable
    {
        ProductStateInfo GetProductState(ProductType productType);
        IReadOnlyDictionary<ProductType, ProductStateInfo> GetAllProductStates();

        bool IsProductConnected(ProductType productType);
        bool IsProductInstalled(ProductType productType);

        /// <summary>
        /// Re-scan all product installation states from disk.
        /// </summary>
        Task RefreshInstallationStatesAsync();

        /// <summary>
        /// Set or clear the checking state for a product.
        /// </summary>
        Task SetCheckingStateAsync(ProductType productType, bool enabled);
    }
}
