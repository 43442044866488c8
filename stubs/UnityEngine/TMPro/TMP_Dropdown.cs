// Stand-in for TMPro.TMP_Dropdown: a list of options. Plain: no list is shown and no caption
// is drawn; the options are kept.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;

            OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }
        }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();

        List<OptionData> Options => m_Options ??= new List<OptionData>();

        public void AddOptions(List<OptionData> options)
        {
            if (options != null) Options.AddRange(options);
        }

        public void ClearOptions() => Options.Clear();
    }
}
