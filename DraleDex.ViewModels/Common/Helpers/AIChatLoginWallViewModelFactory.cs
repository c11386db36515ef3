/*
 * Keeps the settings, event aggregator, brand constants and login-page opener passed to its
 * constructor, and hands them, together with a per-call quit callback, to each new
 * AIChatLoginWallViewModel it builds. Callers then only need to supply the action to run when the
 * chat is quit.
 */
using System;
using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.BrandSpecific;
using DraleDex.Common.Models.InterProductCommunication;
using DraleDex.Common.Services;
using DraleDex.EventAggregator;
using DraleDex.ViewModels.Common.ViewModels;

namespace DraleDex.ViewModels.Common.Helpers;

public class AIChatLoginWallViewModelFactory
{
    private readonly IAppSettings _appSettings;
    private readonly IEventAggregator _eventAggregator;
    private readonly IBrandSpecificConstants _brandSpecificConstants;
    private readonly OpenLoginPage _openLoginPage;

    public AIChatLoginWallViewModelFactory(IAppSettings appSettings, IEventAggregator eventAggregator,
        IBrandSpecificConstants brandSpecificConstants, OpenLoginPage openLoginPage)
    {
        _appSettings = appSettings;
        _eventAggregator = eventAggregator;
        _brandSpecificConstants = brandSpecificConstants;
        _openLoginPage = openLoginPage;
    }

    /// <summary>
    /// Each call builds a new view model that reuses the same shared dependencies; only onQuitChat
    /// differs between calls.
    /// </summary>
    public AIChatLoginWallViewModel Create(Action onQuitChat)
    {
        return new AIChatLoginWallViewModel(_appSettings, _eventAggregator, _brandSpecificConstants, _openLoginPage, onQuitChat);
    }
}
