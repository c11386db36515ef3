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

// Resolves to true for a paid subscription; a rejection (e.g. invalid credentials) reaches the program as RejectedException
function checkForPaidSubscription(userJson) {
    var user = JSON.parse(userJson);
    return coreAdapter.core.checkSubscription({ email: user.email, token: user.token })
        .then(function (premium) { return premium === true; })
        .catch(function (e) { return Catch.Handle(String(e)); });
}
