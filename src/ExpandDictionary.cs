using System;
using System.Linq;
using DevExpress.Xpo.Metadata;

namespace Expand.Data
{
    public class ExpandDictionary : ReflectionDictionary
    {
        /// <summary>
        /// Registers T and every non-generic class derived from it in T's assembly.
        /// </summary>
        public void AddClassInfos<T>()
        {
            foreach (Type type in typeof(T).Assembly.GetTypes().Where(t => t.IsClass && !t.IsGenericTypeDefinition && (t == typeof(T) || t.IsSubclassOf(typeof(T)))))
            {
                GetClassInfo(type);
            }
        }
    }
}
