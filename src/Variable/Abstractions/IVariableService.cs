/*
 * Core contract for reading variables by path, id or prefix and for reading their definitions.
 * Writes take either a value or a raw value with explicit quality, are tagged with a WriteOrigin
 * and return a WriteResult. Subscriptions take a path or prefix, deliver single edges or
 * VariableBatch groups, and end when the returned IDisposable is disposed.
 */
using System;
using System.Collections.Generic;
using BRAVANIA.Variable.Models;

namespace BRAVANIA.Variable.Abstractions;

public interface IVariableService
{
    VariableSnapshot? Get(string path);

    VariableSnapshot? GetById(Guid id);

    IReadOnlyList<VariableSnapshot> Find(string pathPrefix);

    IReadOnlyList<VariableSnapshot> GetAll();

    VariableDefinition? GetDefinition(string path);

    WriteResult Set(string path, object? value, WriteOrigin origin);

    WriteResult SetRaw(string path, object? raw, VarQuality quality, WriteOrigin origin);

    IDisposable SubscribeEdges(string pathOrPrefix, Action<VariableEdge> callback);

    IDisposable SubscribeConflated(string pathOrPrefix, Action<VariableBatch> callback);
}
