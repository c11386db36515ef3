/*
 * Glue between the program and the grammar core loaded before it: the DraleDex core (DraleDexCore) or, for the
 * Galvavio brand, the grammar-check core (GcCore). The program calls initializeCore() once with the core's
 * configuration (JSON) and checkForPaidSubscription() for the premium state; the text-field and paraphrasing
 * adapters reach the core through coreAdapter. The user's dictionary lives here, so every text field shares it.
 */
var coreAdapter = null;

function initializeCore(configJson) {
    var config = JSON.parse(configJson);
    var core = typeof GcCore !== "undefined"
        ? GcCore.createGrammarChecker(config)
        : new DraleDexCore.Core({ apiUrl: config.apiUrl });
    coreAdapter = {
        core: core,
        dictionary: [],
        check: function (request) {
            request.dictionary = this.dictionary;
            return core.check(request);
        },
        addToDictionary: function (word) {
            if (this.dictionary.indexOf(word) < 0) {
                this.dictionary.push(word);
            }
        }
    };
}

// Resolves to true for a paid subscription; refused credentials (403) reach the program as RejectedException,
// other failures (offline, server errors) as a plain error, which keeps the user signed in
function checkForPaidSubscription(userJson) {
    var user = JSON.parse(userJson);
    return coreAdapter.core.checkSubscription({ email: user.email, token: user.token })
        .then(function (premium) { return premium === true; })
        .catch(function (e) {
            if (e && e.status === 403) {
                return Catch.Handle(String(e));
            }
            throw e;
        });
}
