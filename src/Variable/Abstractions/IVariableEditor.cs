/*
 * Extends IVariableService with structural changes: registering definitions with an optional
 * binding, removing or renaming by path, prefix or owner, assigning prefixes to owners, persisting
 * through Save and Load, and creating scopes. By default, RemoveByPrefix leaves system entries
 * out.
 */
using System.Collections.Generic;
using BRAVANIA.Variable.Models;

namespace BRAVANIA.Variable.Abstractions;

public interface IVariableEditor : IVariableService
{
    void Register(VariableDefinition definition, VariableBinding? binding = null);

    void RegisterRange(IEnumerable<VariableDefinition> definitions);

    void Remove(string path);

    void RemoveByPrefix(string pathPrefix, bool includeSystem = false);

    bool RenameByPrefix(string oldPrefix, string newPrefix);

    int RemoveByOwner(string owner);

    void RegisterPrefix(string prefix, string owner);

    void Save();

    void Load(string? basePath);

    IVariableScope CreateScope(string? runId = null);
}
