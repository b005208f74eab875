// Stand-in for ICSharpCode.AvalonEdit.Highlighting.HighlightingManager (not served here): looks up
// a highlighting definition by language name. The stand-in editor shows plain text, so a
// definition carries only its name.
using System;
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public class HighlightingManager
    {
        private static readonly HighlightingManager _instance = new HighlightingManager();

        private readonly Dictionary<string, IHighlightingDefinition> _definitions =
            new Dictionary<string, IHighlightingDefinition>(StringComparer.OrdinalIgnoreCase);

        private HighlightingManager()
        {
            // The languages the callers ask for ("c#", "JavaScript"), under their proper names.
            Register(new NamedDefinition("C#"));
            Register(new NamedDefinition("JavaScript"));
        }

        public static HighlightingManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The definition of that name (any case), or null when none is known.
        /// </summary>
        public IHighlightingDefinition GetDefinition(string name)
        {
            IHighlightingDefinition definition;
            if (name != null && _definitions.TryGetValue(name, out definition))
                return definition;
            return null;
        }

        private void Register(IHighlightingDefinition definition)
        {
            _definitions[definition.Name] = definition;
        }

        private sealed class NamedDefinition : IHighlightingDefinition
        {
            public NamedDefinition(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
