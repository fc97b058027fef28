/*
 * Two enums with explicit values: the kinds of data compared and the consistency state given to
 * each compared item.
 */
using UnityEngine;

public enum ConsistencyDataType
{

    DATA_UNDEFINED = 0,
    DATA_SIOC = 1,
    DATA_CAD = 2,
    DATA_LOCATOR = 3,
    DATA_ROOM = 4
   
}

public enum ConsistencyDataState
{
    STATE_UNDEFINED = 0,
    STATE_MASTER = 1,
    STATE_MISSING = 2,
    STATE_SUPERFLUOUS = 3,
    STATE_INCONSISTANT = 4,
    STATE_VALID = 5
    
}
