/*
 * Diagnostic queries: write traces for one path, plus unfiltered lists of binding-health and
 * subscription statistics.
 */
using System.Collections.Generic;
using BRAVANIA.Variable.Models;

namespace BRAVANIA.Variable.Abstractions;

public interface IVariableDiagnostics
{
    IReadOnlyList<VariableWriteTrace> GetTrace(string path);

    IReadOnlyList<BindingHealth> GetBindingHealth();

    IReadOnlyList<SubscriptionStats> GetSubscriptionStats();
}
