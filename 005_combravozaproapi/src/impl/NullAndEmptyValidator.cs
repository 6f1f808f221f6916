/*
 * Checks every public field of an object by reflection and throws one ArgumentException listing
 * all fields that are null or whose ToString is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace com.bravoza.pro.api.impl
{
    class NullAndEmptyValidator
    {
        public static void validate(object obj)
        {
            Type objAttribute = obj.GetType();
            List<string> validationResult = new List<string>();
            foreach (FieldInfo fieldInfo in objAttribute.GetFields())
            {
                object value = fieldInfo.GetValue(obj);
                // Example: fields a = null and b = "" give "...: a, b"; a numeric 0 passes because
                // its ToString is "0".
                if (value == null || value.ToString().Length == 0)
                {
                    validationResult.Add(fieldInfo.Name);
                }
            }
            if (validationResult.Count > 0)
            {
                throw new ArgumentException("The following parameters cannot be null or empty: " + string.Join(", ", validationResult.ToArray()));
            }
        }
    }
}
