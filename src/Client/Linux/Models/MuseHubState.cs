/*
 * Holds item states in a list that starts empty and cannot be replaced.
 */
using System.Collections.Generic;
using System.Text.Json;
using Dorbeza.Client.Linux.Helpers;

namespace Dorbeza.Client.Linux.Models;

public class MuseHubState
{
    public List<ItemState> Items { get; } = [];
}
