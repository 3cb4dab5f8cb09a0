/*
 * A migration step whose Action receives the step itself and returns an integer.
 */
using System;
using System.Threading.Tasks;

namespace Dorbeza.Client.Linux.Models;

public record MigrationStep(
    string Title,
    string Description,
    string Command,
    Func<MigrationStep, Task<int>> Action);
