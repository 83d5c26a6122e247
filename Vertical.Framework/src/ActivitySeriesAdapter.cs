/*
 * Turns an ActivitySeriesDescriptor into a stored activity series template. CreateContent casts
 * the descriptor and passes it to the private builder. The builder reads the name and description
 * keys and skips any name already used by an existing template. Otherwise it creates the series,
 * copies in the descriptor's items and inserts it through the content manager's framework.
 * Failures are caught and traced rather than passed to the caller.
 */
namespace Vertical.Framework
{
  using System;
  using System.Collections;
  using System.Diagnostics;

  using Act.Framework.ActivitySeries;

  /// <summary>
  /// A base adapter class for creating an activity series template.
  /// </summary>
  internal abstract class ActivitySeriesAdapter : BaseAdapter
  {
    #region Content Provider impl

    /// <summary>
    /// Create an activity series template.
    /// </summary>
    /// <param name="typeDescriptor">VerticalDescriptor containing type creation information.</param>
    public override void CreateContent(BaseContentDescriptor typeDescriptor)
    {
      this.CreateActivitySeriesTemplate(typeDescriptor as ActivitySeriesDescriptor);
    }

    #endregion

    #region User Validation Adapter

    /// <summary>
    /// Key relative to CurrentTypeRootKey.
    /// </summary>
    protected virtual string[] XmlPropertyKeys
    {
      get
      {
        // Subclasses may override this to ask for more keys, but the builder reads name and
        // description, so both must stay in the array.
        return new string[] {"name", "description"};
      }
    }

    #endregion

    #region Private/Protected Members

    private void CreateActivitySeriesTemplate(ActivitySeriesDescriptor typeDescriptor)
    {
      // Declared outside the try so the catch can add the template name to the log when the
      // property collection was already built.
      Hashtable h = null;

      try
      {
        h = typeDescriptor.CreatePropertyCollection(XmlPropertyKeys);
        string name = (string)h["name"];

        // If a template with this name already exists, nothing is created and no error is raised,
        // and execution still reaches the success trace below.
        if (IsActivitySeriesTemplateNameUnique(name))
        {
          CreateActivitySeriesTemplate(name, (string)h["description"], typeDescriptor.GetSeriesItems());
        }
      }
      catch (Exception ex)
      {
        string sName = "Error creating Activity Series";

        if (h != null && h["name"] != null)
          sName = sName + ": " + h["name"].ToString();

        sName = sName + " : " + ex.Message;

        Trace.WriteLine(sName);
        
        // Returning here keeps a failed template from also being logged as added.
        return;
      }

      Trace.WriteLine("Added Activity Series: " + h["name"].ToString(), Act.Shared.Diagnostics.TraceCategory.Data.ToString());
    }

    private void CreateActivitySeriesTemplate(string strName, string strDescription, ActivitySeriesItem[] seriesItems)
    {
      // Items are added to the new series before InsertActivitySeries, so they are stored together
      // with it.
      ActivitySeries series = this.ContentManager.ActFramework.ActivitySeries.CreateSeries();
      series.Name = strName;
      series.Description = strDescription;

      foreach (ActivitySeriesItem item in seriesItems)
      {
        series.Items.Add(item);
      }

      this.ContentManager.ActFramework.ActivitySeries.InsertActivitySeries(series);
    }

    private bool IsActivitySeriesTemplateNameUnique(string strName)
    {
      ActivitySeriesList seriesList = this.ContentManager.ActFramework.ActivitySeries.GetActivitySeriesTemplates();
      foreach (ActivitySeries series in seriesList)
      {
        // Comparison is case-insensitive through ToLower, so "Follow Up" matches an existing
        // "follow up". A null strName throws here, and the caller's catch handles it.
        if (series.Name.ToLower().Equals(strName.ToLower()))
          return false;
      }

      return true;
    }
    #endregion
  }
}
