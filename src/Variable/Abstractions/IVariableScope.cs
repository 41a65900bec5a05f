/*
 * A disposable handle with an Owner string, through which variables are read, written and seeded
 * by name instead of by full path. Scopes can create siblings, import from another scope, and
 * return their values keyed by name.
 */
using System;
using System.Collections.Generic;
using BRAVANIA.Variable.Models;

namespace BRAVANIA.Variable.Abstractions;

public interface IVariableScope : IDisposable
{
    string Owner { get; }

    string Resolve(string name);

    VariableSnapshot? Get(string name);

    WriteResult Set(string name, object value);

    void Seed(VariableDefinition definition, object? initial);

    IVariableScope CreateSibling(string? runId = null);

    void ImportFrom(IVariableScope source);

    IReadOnlyDictionary<string, object?> SnapshotScoped();
}
