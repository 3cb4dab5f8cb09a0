/*
 * Contract for a modal that receives named parameters when displayed and is notified on dismissal.
 */
using System.Collections.Generic;

namespace Dorbeza.Client.Linux.Models.Navigation;

public interface IModal
{
    void OnDisplay(Dictionary<string, object> parameters);
    void OnDismiss();
}
