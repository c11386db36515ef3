/*
 * Browser functions the cores expect, made from the host objects the program installs before this script runs
 * (FetchService, URLSearchParams, console, _setTimeout through setTimeout).
 */
globalThis.fetch = function (url, init) {
    // FetchService takes no init at all for a plain GET
    return init === undefined || init === null
        ? FetchService.FetchAsync(String(url))
        : FetchService.FetchAsync(String(url), init);
};
