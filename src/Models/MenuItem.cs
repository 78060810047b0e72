/*
 * Internal record pairing a titulo and an image resource id with a Type.
 */
using System;

namespace RaltaTor.Models
{
    class MenuItem
    {
        public string titulo { get; set; }
        public int imageResource { get; set; }
        public Type activity { get; set; }
    }
}
