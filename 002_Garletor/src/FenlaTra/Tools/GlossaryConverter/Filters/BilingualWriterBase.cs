using System.Collections.Generic;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// Base of the writers that can write one language pair. Source and target are language
    /// (field) names; MultiBilingualWriter builds one writer per pair through the
    /// (source, target) constructor. With a pair given, the writer's languages are that pair,
    /// source first; without one it writes all languages and the first two stand as the pair.
    /// </summary>
    public abstract class BilingualWriterBase : WriterBase
    {
        protected string _source;
        protected string _target;
        protected FieldDefinition _sourceDefinition;
        protected FieldDefinition _targetDefinition;
        private readonly bool _pairGiven;

        protected BilingualWriterBase()
        {
        }

        protected BilingualWriterBase(string source, string target)
        {
            _source = source;
            _target = target;
            _pairGiven = true;
            Source = source;
            Target = target;
        }

        public override void Initialise(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            base.Initialise(outputPath, fields, attributes);
            _sourceDefinition = _languages.Find(f => f.Name == _source);
            _targetDefinition = _languages.Find(f => f.Name == _target);
            if (_pairGiven && _sourceDefinition != null && _targetDefinition != null)
            {
                _fields.RemoveAll(f => f.FieldType == FieldDefinition.tFieldType.Language && f != _sourceDefinition && f != _targetDefinition);
                _languages = new List<FieldDefinition> { _sourceDefinition, _targetDefinition };
            }
            else
            {
                _sourceDefinition = _languages.Count > 0 ? _languages[0] : null;
                _targetDefinition = _languages.Count > 1 ? _languages[1] : null;
            }
        }
    }
}
