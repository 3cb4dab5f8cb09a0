/*
 * Carries the URI of an item's primary image.
 */
using System;
using System.Net.Http;
using Avalonia.Media;
using Dorbeza.Services;

namespace Dorbeza.Client.Linux.Models;

public readonly record struct ImageSet(Uri PrimaryImageUri);
