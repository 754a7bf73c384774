/*
 * Lets an object save its state into, and recall it from, a string-keyed dictionary.
 */
using System.Collections.Generic;
namespace Agilent.SS.Framework
{
    public interface IDictionarySaveRecall
    {
        void Save(IDictionary<string, object> dict);
        void Recall(IDictionary<string, object> dict);
    }
}
