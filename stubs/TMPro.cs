// Stand-in for TextMeshPro (TMPro), written from the game's calls: a text component. It is not TextMeshPro.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : Component
    {
        /// <summary>
        /// A plain field; TextMeshPro's text is a property that redraws.
        /// </summary>
        public string text;
    }
}
