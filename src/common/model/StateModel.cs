/*
 * Pairs a string Id with a display Name and supplies a fixed two-entry state list.
 */
using System.Collections.Generic;

namespace RenlaDex.common.model {
    public class StateModel {
        public string Id { get; set; }
        public string Name { get; set; }
        public static List<StateModel> GetStateList() {
            // Each call builds a new list, with Id "1" first and "0" second.
            return new List<StateModel> { new StateModel { Id = "1", Name = "有效单据" }, new StateModel { Id = "0", Name = "作废单据" } };
        }
    }
}
