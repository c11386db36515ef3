/*
 * Supplies the automation components, such as the worker thread WordPad runs lookups on.
 */
using DraleDex.UIAccess.Model;

namespace DraleDex.UIAccess;

internal delegate AutomationComponents AutomationAction();
