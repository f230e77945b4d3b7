/*
 * Holds one shared set of DataAgent containers, each built around one data type, and hands them
 * out through read-only properties. The first read of Instance creates the object and runs SetUp,
 * so every agent exists before any caller sees it. Four agents share the ProjectData type and two
 * share ResourceData, and they are told apart only by which property is read. The settings agent
 * is the only one SetUp adds data to.
 */
using UnityEngine;
using Garmetor.Data;

public class DataStorage
{
    /// <summary>
    /// Created lazily by the Instance getter, and stays null until that getter is first read.
    /// </summary>
    private static DataStorage instance;
    private DataAgent targetData = null;
    private DataAgent projectData = null;
    private DataAgent templateProjectData = null;
    private DataAgent extraProjectData = null;
    private DataAgent nowEditProjectData = null;
    private DataAgent userResourceData = null;
    private DataAgent onlineResourceData = null;
    private DataAgent sortData = null;
    private DataAgent loginData = null;
    private DataAgent preferenceData = null;
    private DataAgent messageData = null;
    private DataAgent settingData = null;
    private DataAgent deepLinkData = null;
    private DataAgent deepLinkOpenIDData = null;

    public static DataStorage Instance
    {
        get
        {
            // Construction and SetUp happen together on the first read, so callers never get an
            // instance whose agents are still null.
            if (instance == null)
            {
                instance = new DataStorage();
                instance.SetUp();
            }
            return instance;
        }
    }

    public DataAgent TargetData
    {
        get { return targetData; }
    }

    public DataAgent ProjectData
    {
        get { return projectData; }
    }

    public DataAgent TemplateProjectData
    {
        get { return templateProjectData; }
    }

    public DataAgent ExtraProjectData
    {
        get { return extraProjectData; }
    }

    public DataAgent NowEditProjectData
    {
        get { return nowEditProjectData; }
    }

    public DataAgent UserResourceData
    {
        get { return userResourceData; }
    }

    public DataAgent OnlineResource
    {
        get { return onlineResourceData; }
    }

    public DataAgent SortData
    {
        get { return sortData; }
    }

    public DataAgent LoginData
    {
        get { return loginData; }
    }

    public DataAgent PreferenceData
    {
        get { return preferenceData; }
    }

    public DataAgent MessageData
    {
        get { return messageData; }
    }

    public DataAgent SettingData
    {
        get { return settingData; }
    }

    public DataAgent DeepLinkData
    {
        get { return deepLinkData; }
    }

    public DataAgent DeepLinkOpenIDData
    {
        get { return deepLinkOpenIDData; }
    }

    /// <summary>
    /// Public, so a second call replaces every agent with a newly constructed one and a fresh
    /// default setting, and callers that read the properties afterwards no longer see what the old
    /// agents held.
    /// </summary>
    public void SetUp()
    {
        targetData = new DataAgent(typeof(TargetData));
        projectData = new DataAgent(typeof(ProjectData));
        templateProjectData = new DataAgent(typeof(ProjectData));
        extraProjectData = new DataAgent(typeof(ProjectData));
        nowEditProjectData = new DataAgent(typeof(ProjectData));
        userResourceData = new DataAgent(typeof(ResourceData));
        onlineResourceData = new DataAgent(typeof(ResourceData));
        sortData = new DataAgent(typeof(SortData));
        loginData = new DataAgent(typeof(LoginData));
        preferenceData = new DataAgent(typeof(PreferenceData));
        messageData = new DataAgent(typeof(MessageData));
        deepLinkData = new DataAgent(typeof(DeepLinkData));
        deepLinkOpenIDData = new DataAgent(typeof(DeepLinkOpenIDData));
        settingData = new DataAgent(typeof(SettingData));
        // Seeds the settings agent with one default SettingData, so it is the only agent this
        // method puts data into.
        SettingData dataAdd = new SettingData();
        settingData.AddData(dataAdd);
    }
}
