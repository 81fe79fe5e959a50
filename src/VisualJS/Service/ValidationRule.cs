/*
 * Holds a named validation rule with its rule text and message; Define rewrites each "Values(" in
 * the rule as "$value.Call(this, " before building one.
 */
using System;

namespace VisualJS.Service
{
    public class ValidationRule
    {
        public string Name;
        public string Rule;
        public string Message;

        public ValidationRule(string name, string rule, string message)
        {
            this.Name = name;
            this.Rule = rule;
            this.Message = message;
        }

        public static object Define(string name, string rule, string message)
        {
            return new ValidationRule(name, rule.Replace("Values(", "$value.Call(this, "), message);
        }
    }
}
