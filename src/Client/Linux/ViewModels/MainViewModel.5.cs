using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dorbeza.Client.Linux.Models;
using Dorbeza.Generated.Cosmos;

namespace Dorbeza.Client.Linux.ViewModels;

public partial class MainViewModel : ObservableRecipient
{
    internal partial class LibraryModelListGenerationContext : JsonSerializerContext
    {
    }
}
