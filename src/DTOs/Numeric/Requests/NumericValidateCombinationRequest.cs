/*
 * Carries the JSON body for validating a chosen set of main and additional numbers against a
 * product's draw. addRound is fixed at false and multiplier at 1.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Numeric.Requests
{
    public class NumericValidateCombinationRequest : IValidateRequest
    {
        /// <summary>
        /// Draw number comes before the number lists here, unlike in the register request
        /// constructor. The lists are kept by reference, not copied.
        /// </summary>
        public NumericValidateCombinationRequest(string productCode, string drawNumber, List<int> numbers, List<int> addNumbers) 
        {
            ProductCode = productCode;
            Numbers = numbers;
            DrawNumber = drawNumber;
            AddNumbers = addNumbers;
        }


        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("numbers")]
        public List<int> Numbers { get; set; }

        [JsonProperty("addNumbers")]
        public List<int> AddNumbers { get; set; }

        [JsonProperty("addRound")]
        public bool AddRound { get { return false; } }

        [JsonProperty("drawNumber")]
        public string DrawNumber { get; set; }

        [JsonProperty("multiplier")]
        public int Multiplier { get { return 1; } }
    }
}
