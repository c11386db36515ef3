/*
 * Text fields for the program (TextFieldAdapterHelper, TextFieldWrapper): one object per checked field, created and
 * updated in place from the JSON message the program builds (textId, User, IsPremium, PreferredLanguages,
 * motherTongue, pickyMode, languageVariant, IsLanguageForced). check() resolves to the core's result with the
 * field's ignored rules and words taken out; getErrors() gives the last result, filtered the same way.
 */
var nextTextFieldInstance = 1;

function TextField() {
    this.instanceId = "textfield-" + nextTextFieldInstance++;
    this.info = {};
    this.text = "";
    this.result = null;
    this.ignoredRules = [];
    this.ignoredWords = [];
}

TextField.prototype.isIgnored = function (error) {
    var ignoredRule = this.ignoredRules.some(function (rule) {
        return rule.ruleId === error.rule.id && (!rule.phrase || rule.phrase === "*" || rule.phrase === error.originalPhrase);
    });
    return ignoredRule || (error.isSpellingError && this.ignoredWords.indexOf(error.originalPhrase) >= 0);
};

TextField.prototype.getErrors = function () {
    var self = this;
    var result = this.result;
    if (!result) {
        return null;
    }
    var filtered = { sentenceRanges: result.sentenceRanges, language: result.language };
    ["errors", "pickyErrors", "premiumErrors", "premiumPickyErrors", "recommendationErrors"].forEach(function (list) {
        filtered[list] = result[list].filter(function (error) { return !self.isIgnored(error); });
    });
    return filtered;
};

TextField.prototype.check = function () {
    var self = this;
    var info = this.info;
    var variants = info.languageVariant || {};
    var forced = info.IsLanguageForced && info.PreferredLanguages && info.PreferredLanguages.length > 0;
    return coreAdapter.check({
        text: this.text,
        language: forced ? info.PreferredLanguages[0] : "auto",
        motherTongue: info.motherTongue,
        preferredVariants: [variants.en, variants.de, variants.ca, variants.pt].filter(Boolean).join(","),
        picky: info.pickyMode === "picky"
    }).then(function (result) {
        self.result = result;
        return self.getErrors();
    });
};

TextField.prototype.ignoreRule = function (rule) {
    this.ignoredRules.push(rule);
};

TextField.prototype.ignoreWord = function (phrase) {
    this.ignoredWords.push(phrase);
};

TextField.prototype.addToDictionary = function (phrase) {
    coreAdapter.addToDictionary(phrase);
};

function parseAndCreateTextField(message) {
    var textField = new TextField();
    updateTextField(textField, message);
    return textField;
}

function updateTextField(textField, message) {
    textField.info = JSON.parse(message);
}

function setTextFieldText(textField, text) {
    textField.text = text;
}
