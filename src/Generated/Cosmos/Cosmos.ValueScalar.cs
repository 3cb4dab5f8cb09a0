#pragma warning disable
using System.Net.Http;
using System.Net.Http.Json;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Polly;
using Projektanker.Icons.Avalonia;

namespace Dorbeza.Generated.Cosmos {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("MuseHub.CosmosGenerator", "1.0.0")]
    public readonly record struct ValueScalar: System.IEquatable<ValueScalar> 
    {
        public ValueScalar(string Value) {
            this.Value = Value;
        }
        
        public string Value { get; init; }
        
        public static implicit operator string(ValueScalar v)
        {
            return v.Value;
        }
        
        public static implicit operator ValueScalar(string value)
        {
            return new ValueScalar(value);
        }
    }
}
#pragma warning restore
