/*
 * Pairs an icone string with a Type held in activity.
 */
using System;

namespace RaltaTor.Models
{
    public class OpcoesEVNODOR
    {
        public string icone { get; set; }
        public Type activity { get; set; }
    }
}
