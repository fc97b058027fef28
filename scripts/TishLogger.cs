/*
 * Keeps one persistent logger that appends timestamped lines to two text files in the working
 * directory, one for tracker data and one for buttons. Each kind is gated by its own static flag;
 * while a flag is false, its file is neither created nor written. Start creates the session files,
 * and the add methods need those paths before they write.
 */
using System;
using System.IO;
using UnityEngine;

public class TishLogger : MonoBehaviour
{
    private static TishLogger m_instance;

    /// <summary>
    /// Lazily finds an existing logger in the scene, or creates and persists a new one.
    /// </summary>
    public static TishLogger Instance
    {
        get
        {
            if(m_instance == null)
            {
                SetupInstance();
            }

            return m_instance;
        }
    }

    private void Start()
    {
        // The first logger to start becomes the instance and survives scene loads; any other
        // destroys its own object.
        if (m_instance == null || m_instance == this)
        {
            m_instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }

        CreateSessionTXTFile();
        CreateSessionButtonsTXTFile();
    }

    private static void SetupInstance()
    {
        m_instance = FindObjectOfType<TishLogger>();
        if (m_instance == null)
        {
            GameObject gameObject = new GameObject();
            gameObject.name = "TishLogger";
            m_instance = gameObject.AddComponent<TishLogger>();
            DontDestroyOnLoad(gameObject);
        }
    }

    private static void CreateSessionTXTFile()
    {
        if (!m_logSessionDtrack) return;

        // The name is year_month_day_hour_minute_second_millisecond in local time with no zero
        // padding, so minute 5 appears as 5 rather than 05.
        string newFileName = DateTime.Now.Year.ToString() + "_" + DateTime.Now.Month.ToString() + "_" + DateTime.Now.Day.ToString() + "_" + DateTime.Now.Hour.ToString() + "_" + DateTime.Now.Minute.ToString() + "_" + DateTime.Now.Second.ToString() + "_" + DateTime.Now.Millisecond.ToString();
        // The relative path resolves against the process's working directory.
        m_currentSessionDTrackPathFile = "./TishLogs_" + newFileName + ".txt";

        // AppendText creates the file if absent and appends otherwise, and the using block closes
        // it after the header line.
        using (StreamWriter sw = File.AppendText(m_currentSessionDTrackPathFile))
        {
            sw.WriteLine("Log of " + newFileName);
        }
    }

    private static void CreateSessionButtonsTXTFile()
    {
        if (!m_logSessionButton) return;

        string newFileName = DateTime.Now.Year.ToString() + "_" + DateTime.Now.Month.ToString() + "_" + DateTime.Now.Day.ToString() + "_" + DateTime.Now.Hour.ToString() + "_" + DateTime.Now.Minute.ToString() + "_" + DateTime.Now.Second.ToString() + "_" + DateTime.Now.Millisecond.ToString();
        // The "Buttons" suffix keeps this file distinct even when both stamps fall in the same
        // millisecond.
        m_currentSessionButtonsPathFile = "./TishLogs_" + newFileName + "Buttons.txt";

        using (StreamWriter sw = File.AppendText(m_currentSessionButtonsPathFile))
        {
            sw.WriteLine("Buttons Log of " + newFileName);
        }
    }

    public void AddLineToLogDTrack(string newLine)
    {
        if (!m_logSessionDtrack) return;

        // Each line opens and closes the file, so it is written at once at the cost of one open
        // per call.
        using (StreamWriter sw = File.AppendText(m_currentSessionDTrackPathFile))
        {
            // DateTime.ToString uses the current culture's date and time format.
            sw.WriteLine(DateTime.Now.ToString() + " : " + newLine);
        }
    }

    public void AddLineToLogButtons(string newLine)
    {
        if (!m_logSessionButton) return;

        using (StreamWriter sw = File.AppendText(m_currentSessionButtonsPathFile))
        {
            sw.WriteLine(DateTime.Now.ToString() + " : " + newLine);
        }
    }

    /// <summary>
    /// The flags and paths are static, so every logger instance shares them.
    /// </summary>
    private static bool m_logSessionDtrack = false;
    private static string m_currentSessionDTrackPathFile = "";

    private static bool m_logSessionButton = false;
    private static string m_currentSessionButtonsPathFile = "";
}
