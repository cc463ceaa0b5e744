/*
 * Pairs one eValidationField with a list of RegexPattern entries and converts the pair to and from
 * bytes. The field is written before the list, and DeserializeMessage reads in that order,
 * replacing Patterns with the list it reads.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
    public class ValidationRegex
    {
        public eValidationField Field { get; set; }
        public List<RegexPattern> Patterns { get; set; }

        public ValidationRegex()
        {
            InitRefTypes();
        }

        public byte[] SerializeMessage()
        {
            byte[] array = ArrayManager.GetNewArray();
            int idx = 0;
            ArrayManager.WriteeValidationField(ref array, ref idx, Field);
            ArrayManager.WriteListRegexPattern(ref array, ref idx, Patterns);
            Array.Resize(ref array, idx);
            return array;
        }

        public void DeserializeMessage(byte[] data)
        {
            int idx = 0;
            Field = ArrayManager.ReadeValidationField(data, ref idx);
            Patterns = ArrayManager.ReadListRegexPattern(data, ref idx);
        }

        private void InitRefTypes()
        {
            Field = eValidationField.None;
            // Patterns starts as an empty list rather than null.
            Patterns = new List<RegexPattern>();
        }
    }
}
