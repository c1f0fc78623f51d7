/*
 * Reuses OpenSpread's behaviour unchanged under a separate type name.
 */
using UnityEngine;

public class OpenHistorySpread : OpenSpread {
}
