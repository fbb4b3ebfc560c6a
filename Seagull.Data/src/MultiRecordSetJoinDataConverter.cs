using System;
using System.Collections.Generic;
using Seagull.Data.Core;
using Seagull.Data.XmlSerialization;
using Seagull.Data.XmlSerialization.XmlSerializationUtility;
using Seagull.Framework.Logging;

namespace Seagull.Data
{
  /// <summary>
  /// Turns the primary MultiRecordSet's join definitions into join rows, validates them, and orders
  /// them so each row after the first joins onto a record set already joined.
  /// </summary>
  static class MultiRecordSetJoinDataConverter
  {
    /// <summary>
    /// Description: Convert Info in MultiRecordSetData.Join to a list of multi database join row infos.
    /// Output: New list of multi database join row infos, or null if errors.
    /// </summary>
    /// <param name="databaseRecordSets">List of all database record sets, including multiRecordSet.</param>
    /// <param name="multiDatabaseJoinRowInfoList">Output parameter. Database join row info list, filled in here.</param>
    /// <param name="errorCode">Output parameter. Initialize to success, set to failure code if error.</param>
    public static void ConvertJoinData(DatabaseSetupData databaseSetupData, List<DatabaseRecordSet> databaseRecordSets, ref List<MultiDatabaseJoinRowInfo> multiDatabaseJoinRowInfoList, ref DatabaseErrorCode errorCode, List<String> additionalErrorText)
    {
      // Create info.
      if (!JoinRowInfoCreate(databaseSetupData, databaseRecordSets, ref multiDatabaseJoinRowInfoList, ref errorCode, additionalErrorText))
      {
        return;
      }

      // Make sure we use all databases.
      if (!JoinRowInfoTestAllDatabasesUsed(databaseRecordSets, multiDatabaseJoinRowInfoList, ref errorCode, additionalErrorText))
      {
        return;
      }

      // Make sure we don't use the same database - yet.
      if (!JoinRowInfoTestSameDatabase(multiDatabaseJoinRowInfoList, ref errorCode, additionalErrorText))
      {
        return;
      }

      // Make sure we don't duplicate any joins.
      if (!JoinRowInfoTestDuplicates(multiDatabaseJoinRowInfoList, ref errorCode, additionalErrorText))
      {
        return;
      }

      // Make sure we don't have any unlinked database connections. E.g. join 1, 4 and 2, 3 is unlinked.
      if (!JoinRowInfoTestUnlinked(multiDatabaseJoinRowInfoList, ref errorCode, additionalErrorText))
      {
        return;
      }

      // Make sure we don't have mixed types in join filed. E.g. cannot join text with a number field, or visa versa.
      if (!JoinRowInfoTestTypes(multiDatabaseJoinRowInfoList, ref errorCode, additionalErrorText))
      {
        return;
      }

      // Sort by record set usage. The first join row uses two record sets. All subsequent join rows must join to record sets already used in previous join rows.
      if (!JoinRowInfoSortByUsage(multiDatabaseJoinRowInfoList))
      {
        errorCode = DatabaseErrorCode.TwinJoinsMustBeOverlapping;
        additionalErrorText.Clear();
        additionalErrorText.Add(multiDatabaseJoinRowInfoList[multiDatabaseJoinRowInfoList.Count - 1].OriginalRowNumber.ToString());
        return;
      }

      // Make sure we don't have circular references. E.g. join 1, 2, join 2, 3, join 3, 1.
      // Nested groups should run ok, e.g. join 1, 2, join 2, 3, join 3, 4, join 4, 1.
      JoinRowInfoTestCircularReferences(multiDatabaseJoinRowInfoList, ref errorCode, additionalErrorText);
    }

    /// <summary>
    /// Finds first match in record sets.
    /// </summary>
    static DatabaseRecordSet FindRecordSet(string recordSetName, List<DatabaseRecordSet> databaseRecordSets)
    {
      foreach (var databaseRecordSet in databaseRecordSets)
      {
        if (databaseRecordSet.Name == recordSetName)
        {
          return databaseRecordSet;
        }
      }
      return null;
    }

    static bool JoinRowInfoCreate(DatabaseSetupData databaseSetupData, List<DatabaseRecordSet> databaseRecordSets, ref List<MultiDatabaseJoinRowInfo> multiDatabaseJoinRowInfoList, ref DatabaseErrorCode errorCode, List<String> additionalErrorText)
    {
      // The list is reused if given, so rows from an earlier call never remain.
      if (multiDatabaseJoinRowInfoList == null)
      {
        multiDatabaseJoinRowInfoList = new List<MultiDatabaseJoinRowInfo>();
      }
      else
      {
        multiDatabaseJoinRowInfoList.Clear();
      }

      // Exit with false if this is not a multirecordSet, though this is nothing wrong with this situation. This is an invalid call to this function.
      var primaryRecordSetData = databaseSetupData.GetPrimaryRecordSetData() as MultiRecordSetData;
      _log.Assert(primaryRecordSetData != null, "Missing MultiRecordSetData");
      if (primaryRecordSetData == null)
      {
        return false;
      }

      List<JoinData> joinData;

      // Get join data, this does not have to be set (if user wants to do a merge view).
      // We can have Join data or Joins data.
      if (primaryRecordSetData.Joins != null && primaryRecordSetData.Joins.Count > 0)
      {
        joinData = primaryRecordSetData.Joins;
      }
      else if (primaryRecordSetData.Join != null)
      {
        joinData = new List<JoinData>();
        joinData.Add(primaryRecordSetData.Join); // Add single join as part of loop.
      }
      else
      {
        return true; // Exit with no join rows.
      }

      // Build join row info from join data.
      var joinRowCount = 1;
      foreach (var join in joinData)
      {
        var joinRowInfo = new MultiDatabaseJoinRowInfo();
        // The row is added before it is filled, so on a failure below the list holds a partly
        // filled last row.
        multiDatabaseJoinRowInfoList.Add(joinRowInfo);
        joinRowInfo.OriginalRowNumber = joinRowCount;
        var dbOperator = DbOperator.Error;
        FieldName leftFieldName, rightFieldName;
        // Field names are parsed with square brackets as quotes, the same quoting the SQL Server
        // and text-file interfaces use.
        if (!DatabaseParser.ParseJoinCondition(join.Condition, '[', ']', out leftFieldName, out rightFieldName, ref dbOperator))
        {
          errorCode = DatabaseErrorCode.ValidationErrorJoinParsingProblem;
          return false;
        }
        joinRowInfo.Operator = dbOperator;

        // Get left record set defined by field name.
        joinRowInfo.LeftRecordSet = FindRecordSet(leftFieldName.RecordSetName, databaseRecordSets);
        if (joinRowInfo.LeftRecordSet == null)
        {
          errorCode = DatabaseErrorCode.NoRecordSetForFieldName;
          // Each error replaces additionalErrorText with only the values for this error.
          additionalErrorText.Clear();
          additionalErrorText.Add(leftFieldName.RecordSetName);
          return false;
        }

        // Get right record set defined by field name.
        joinRowInfo.RightRecordSet = FindRecordSet(rightFieldName.RecordSetName, databaseRecordSets);
        if (joinRowInfo.RightRecordSet == null)
        {
          errorCode = DatabaseErrorCode.NoRecordSetForFieldName;
          additionalErrorText.Clear();
          additionalErrorText.Add(rightFieldName.RecordSetName);
          return false;
        }

        // Get left field number of matching name.
        int fieldNumber;
        if (!joinRowInfo.LeftRecordSet.FindField(leftFieldName, out fieldNumber))
        {
          errorCode = DatabaseErrorCode.NoFieldInRecordSet; 
          additionalErrorText.Clear();
          additionalErrorText.Add(leftFieldName.TableName + "." + leftFieldName.ColumnName);
          return false;
        }
        joinRowInfo.LeftFieldNumber = fieldNumber;
        joinRowInfo.LeftDbType = joinRowInfo.LeftRecordSet.GetColumnType(fieldNumber);

        // Get right field number of matching name.
        if (!joinRowInfo.RightRecordSet.FindField(rightFieldName, out fieldNumber))
        {
          errorCode = DatabaseErrorCode.NoFieldInRecordSet;
          additionalErrorText.Clear();
          additionalErrorText.Add(rightFieldName.TableName + "." + rightFieldName.ColumnName);
          return false;
        }
        joinRowInfo.RightFieldNumber = fieldNumber;
        joinRowInfo.RightDbType = joinRowInfo.RightRecordSet.GetColumnType(fieldNumber);
        joinRowCount++;
      }
      return true;
    }

    /// <summary>
    /// I.e. all the databases must used, i.e. database 1 cannot be joined to itself.
    /// We can have a false positive error when doing circular references. A circular reference and join to same database would cause this to trip too.
    /// </summary>
    static bool JoinRowInfoTestAllDatabasesUsed(List<DatabaseRecordSet> databaseRecordSets, List<MultiDatabaseJoinRowInfo> multiDatabaseJoinRowInfoList, ref DatabaseErrorCode errorCode, List<String> additionalErrorText)
    {
      foreach (var databaseRecordSet in databaseRecordSets)
      {
        // Find this databaseRecordSet in the info list, should be in left or right record sets.
        var found = false;
        foreach (var multiDatabaseJoinRowInfo in multiDatabaseJoinRowInfoList)
        {
          if (databaseRecordSet == multiDatabaseJoinRowInfo.LeftRecordSet || databaseRecordSet == multiDatabaseJoinRowInfo.RightRecordSet)
          {
            found = true;
            break;
          }
        }

        if (!found)
        {
          errorCode = DatabaseErrorCode.NoRecordSetForTwinJoin;
          additionalErrorText.Clear();
          additionalErrorText.Add(databaseRecordSet.Name);
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Walking from the last row back, a row is rejected when both its record sets already appear
    /// in earlier rows, since joining it would close a loop. E.g. rows (1,2), (2,3), (3,1): row 3
    /// finds both 3 and 1 earlier.
    /// </summary>
    static bool JoinRowInfoTestCircularReferences(List<MultiDatabaseJoinRowInfo> multiDatabaseJoinRowInfoList, ref DatabaseErrorCode errorCode, List<String> additionalErrorText)
    {
      // A circular reference exists when there are more than 2 databases, but we never have a join to the same table twice.
      // E.g. join 1, 2, join 2, 3, join 3, 1.
      for (var i = multiDatabaseJoinRowInfoList.Count - 1; i >= 0; i--)
      {
        var k = i - 1;
        var leftRecordSetFound = false;
        var rightRecordSetFound = false;
        for (; k >= 0; k--)
        {
          if (multiDatabaseJoinRowInfoList[i].LeftRecordSet == multiDatabaseJoinRowInfoList[k].LeftRecordSet || multiDatabaseJoinRowInfoList[i].LeftRecordSet == multiDatabaseJoinRowInfoList[k].RightRecordSet)
          {
            leftRecordSetFound = true;
          }
          if (multiDatabaseJoinRowInfoList[i].RightRecordSet == multiDatabaseJoinRowInfoList[k].LeftRecordSet || multiDatabaseJoinRowInfoList[i].RightRecordSet == multiDatabaseJoinRowInfoList[k].RightRecordSet)
          {
            rightRecordSetFound = true;
          }
          if (leftRecordSetFound)
          {
            if (rightRecordSetFound)
            {
              errorCode = DatabaseErrorCode.InvalidCircularReference;
              additionalErrorText.Clear();
              // Unlike the other checks, these are 0-based positions in the sorted list, not
              // original row numbers.
              additionalErrorText.Add(i.ToString());
              additionalErrorText.Add(k.ToString());
              return false;
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Two rows joining the same pair of record sets in either direction are duplicates, e.g. (A,B)
    /// and (B,A).
    /// </summary>
    static bool JoinRowInfoTestDuplicates(List<MultiDatabaseJoinRowInfo> multiDatabaseJoinRowInfoList, ref DatabaseErrorCode errorCode, List<String> additionalErrorText)
    {
      for (var i = 0; i < multiDatabaseJoinRowInfoList.Count; i++)
      {
        var limit = multiDatabaseJoinRowInfoList.Count;
        for (var k = i + 1; k < limit; k++)
        {
          if (multiDatabaseJoinRowInfoList[i].LeftRecordSet == multiDatabaseJoinRowInfoList[k].LeftRecordSet && multiDatabaseJoinRowInfoList[i].RightRecordSet == multiDatabaseJoinRowInfoList[k].RightRecordSet ||
              multiDatabaseJoinRowInfoList[i].LeftRecordSet == multiDatabaseJoinRowInfoList[k].RightRecordSet && multiDatabaseJoinRowInfoList[i].RightRecordSet == multiDatabaseJoinRowInfoList[k].LeftRecordSet)
          {
            errorCode = DatabaseErrorCode.ValidateErrorTwoJoinsForSameDatabase; 
            additionalErrorText.Clear();
            additionalErrorText.Add(multiDatabaseJoinRowInfoList[i].OriginalRowNumber.ToString());
            additionalErrorText.Add(multiDatabaseJoinRowInfoList[k].OriginalRowNumber.ToString());
            return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Left and right databases must not be the same, it would look weird on a document anyway.
    /// </summary>
    static bool JoinRowInfoTestSameDatabase(List<MultiDatabaseJoinRowInfo> multiDatabaseJoinRowInfoList, ref DatabaseErrorCode errorCode, List<String> additionalErrorText)
    {
      foreach (var multiDatabaseJoinRowInfo in multiDatabaseJoinRowInfoList)
      {
        if (multiDatabaseJoinRowInfo.LeftRecordSet == multiDatabaseJoinRowInfo.RightRecordSet)
        {
          errorCode = DatabaseErrorCode.ValidationErrorJoiningSameDatabase;
          additionalErrorText.Clear();
          additionalErrorText.Add(multiDatabaseJoinRowInfo.LeftRecordSet.Name);
          additionalErrorText.Add(multiDatabaseJoinRowInfo.OriginalRowNumber.ToString());
          return false;
        }
      }
      return true;
    }

    static bool JoinRowInfoTestTypes(List<MultiDatabaseJoinRowInfo> multiDatabaseJoinRowInfoList, ref DatabaseErrorCode errorCode, List<String> additionalErrorText)
    {
      foreach (var multiDatabaseJoinRowInfo in multiDatabaseJoinRowInfoList)
      {
        var leftRecordSet = multiDatabaseJoinRowInfo.LeftRecordSet;
        var rightRecordSet = multiDatabaseJoinRowInfo.RightRecordSet;
        _log.Assert((leftRecordSet != null && rightRecordSet != null), "record set not found");
        // Only numeric versus non-numeric is compared, so two different numeric types still pass.
        if (leftRecordSet != null && rightRecordSet != null && multiDatabaseJoinRowInfo.LeftDbType.IsNumeric() != multiDatabaseJoinRowInfo.RightDbType.IsNumeric())
        {
          errorCode = DatabaseErrorCode.MixedTypesInJoinClause;
          additionalErrorText.Clear();
          additionalErrorText.Add(multiDatabaseJoinRowInfo.OriginalRowNumber.ToString());
          var columnName = leftRecordSet.GetColumnName(multiDatabaseJoinRowInfo.LeftFieldNumber).ToString();
          additionalErrorText.Add(columnName);
          additionalErrorText.Add(leftRecordSet.GetColumnType(multiDatabaseJoinRowInfo.LeftFieldNumber).ToString());
          columnName = rightRecordSet.GetColumnName(multiDatabaseJoinRowInfo.RightFieldNumber).ToString();
          additionalErrorText.Add(columnName);
          additionalErrorText.Add(rightRecordSet.GetColumnType(multiDatabaseJoinRowInfo.RightFieldNumber).ToString());
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Each row must share a record set with at least one other row. This catches isolated rows but
    /// not two separate linked groups, e.g. (1,2),(2,3) with (4,5),(5,6).
    /// </summary>
    static bool JoinRowInfoTestUnlinked(List<MultiDatabaseJoinRowInfo> multiDatabaseJoinRowInfoList, ref DatabaseErrorCode errorCode, List<String> additionalErrorText)
    {
      if (multiDatabaseJoinRowInfoList.Count <= 1)
      {
        return true; // No unlinked errors possible.
      }
      for (var i = 0; i < multiDatabaseJoinRowInfoList.Count; i++)
      {
        var found = false;
        for (var k = 0; k < multiDatabaseJoinRowInfoList.Count; k++)
        {
          if (i != k)
          {
            if (multiDatabaseJoinRowInfoList[i].LeftRecordSet == multiDatabaseJoinRowInfoList[k].LeftRecordSet ||
                multiDatabaseJoinRowInfoList[i].RightRecordSet == multiDatabaseJoinRowInfoList[k].RightRecordSet ||
                multiDatabaseJoinRowInfoList[i].LeftRecordSet == multiDatabaseJoinRowInfoList[k].RightRecordSet ||
                multiDatabaseJoinRowInfoList[i].RightRecordSet == multiDatabaseJoinRowInfoList[k].LeftRecordSet)
            {
              found = true;
              break;
            }
          }
        }

        if (!found)
        {
          errorCode = DatabaseErrorCode.TwinJoinsMustBeOverlapping;
          additionalErrorText.Clear();
          additionalErrorText.Add(multiDatabaseJoinRowInfoList[i].OriginalRowNumber.ToString());
          return false;
        }
      }
      return true;
    }


    /// <summary>
    /// Description: Sort join row info list by usage numbers. This ensures we can join each database to databases created in the join process.
    /// 
    /// </summary>
    /// <param name="multiDatabaseJoinRowInfoList">Join row info list.</param>
    static bool JoinRowInfoSortByUsage(List<MultiDatabaseJoinRowInfo> multiDatabaseJoinRowInfoList)
    {
      // The purpose of this routine is to sort our join row info list, such that at least
      // one parameter in each row is used at all times.

      var i = 0;
      for (var rowCount = multiDatabaseJoinRowInfoList.Count; i < rowCount; i++)
      {
        var foundLastRowInRange = false;
        var newUsageRowIndex = i + 1;
        if (newUsageRowIndex < rowCount)
        {
          // Check for next usage row in very next row, 2 rows from start.
          while (newUsageRowIndex < rowCount)
          {
            var foundNextRowInRange = false;
            for (var k = 0; k <= i; k++)
            {
              if (multiDatabaseJoinRowInfoList[newUsageRowIndex].LeftRecordSet == multiDatabaseJoinRowInfoList[k].LeftRecordSet || multiDatabaseJoinRowInfoList[newUsageRowIndex].LeftRecordSet == multiDatabaseJoinRowInfoList[k].RightRecordSet)
              {
                var multiDatabaseJoinRowInfo = multiDatabaseJoinRowInfoList[newUsageRowIndex];
                multiDatabaseJoinRowInfoList.RemoveAt(newUsageRowIndex);
                // The list length is unchanged by the remove and insert, so rowCount stays valid.
                multiDatabaseJoinRowInfoList.Insert(i + 1, multiDatabaseJoinRowInfo);
                foundNextRowInRange = true;
                break;
              }
              // When only the right side matches, the row is flipped so its already-joined record
              // set is on the left. The DbTypes are swapped with the field numbers and the operator is
              // mirrored, e.g. B > A becomes A < B.
              if (multiDatabaseJoinRowInfoList[newUsageRowIndex].RightRecordSet == multiDatabaseJoinRowInfoList[k].LeftRecordSet || multiDatabaseJoinRowInfoList[newUsageRowIndex].RightRecordSet == multiDatabaseJoinRowInfoList[k].RightRecordSet)
              {
                var multiDatabaseJoinRowInfo = multiDatabaseJoinRowInfoList[newUsageRowIndex];
                var tempRecordSet = multiDatabaseJoinRowInfo.LeftRecordSet;
                multiDatabaseJoinRowInfo.LeftRecordSet = multiDatabaseJoinRowInfo.RightRecordSet;
                multiDatabaseJoinRowInfo.RightRecordSet = tempRecordSet;
                var tempFieldNumber = multiDatabaseJoinRowInfo.LeftFieldNumber;
                multiDatabaseJoinRowInfo.LeftFieldNumber = multiDatabaseJoinRowInfo.RightFieldNumber;
                multiDatabaseJoinRowInfo.RightFieldNumber = tempFieldNumber;
                var tempDbType = multiDatabaseJoinRowInfo.LeftDbType;
                multiDatabaseJoinRowInfo.LeftDbType = multiDatabaseJoinRowInfo.RightDbType;
                multiDatabaseJoinRowInfo.RightDbType = tempDbType;
                if (multiDatabaseJoinRowInfo.Operator == DbOperator.Lesser) multiDatabaseJoinRowInfo.Operator = DbOperator.Greater; else if (multiDatabaseJoinRowInfo.Operator == DbOperator.Greater) multiDatabaseJoinRowInfo.Operator = DbOperator.Lesser;
                else if (multiDatabaseJoinRowInfo.Operator == DbOperator.LesserOrEqual) multiDatabaseJoinRowInfo.Operator = DbOperator.GreaterOrEqual; else if (multiDatabaseJoinRowInfo.Operator == DbOperator.GreaterOrEqual) multiDatabaseJoinRowInfo.Operator = DbOperator.LesserOrEqual;
                multiDatabaseJoinRowInfoList.RemoveAt(newUsageRowIndex);
                multiDatabaseJoinRowInfoList.Insert(i + 1, multiDatabaseJoinRowInfo);
                foundNextRowInRange = true;
                break;
              }
            }

            if (foundNextRowInRange)
            {
              foundLastRowInRange = true;
              break;
            }
            newUsageRowIndex++;
          }
          if (!foundLastRowInRange)
          {
            _log.Assert("next not found");
            return false;
          }
        }
      }
      return true;
    }
    #region Instance Variables

    static Log _log = new Log();
    #endregion Instance Variables
  }
}
