/*
 * Code-behind for a page that maintains report_material_grouping, which assigns material
 * departments to one of two fixed groups with a display name and an ordering value. Page_Load
 * opens the shared MySQL connection, sets the labels for the session language and fills the add
 * form on first load. It also handles three requests: the "del" query string, the "edit" query
 * string, and a script postback that saves an edited row. The grouping list is built as a raw HTML
 * string, in which each row is keyed as "GroupingID_SubGroupingID_MaterialDeptCode". Each add,
 * save and delete ends with a redirect to the bare page, so the next load lists the table from
 * fresh data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;

using POSMySQL.POSControl;

public partial class Preferences_setReportMaterialGrouping : System.Web.UI.Page
{
    /// <summary>
    /// Replaced in Page_Load by the connection from EstablishConnection. bntOK_Click and
    /// saveReportMaterialGrouping use it through this field, which works because ASP.NET runs
    /// Page_Load before control event handlers.
    /// </summary>
    MySqlConnection objConn = new MySqlConnection();
    CDBUtil objDB = new CDBUtil();
    /// <summary>
    /// Public so the same colours can style the header row and the per-group summary rows built in
    /// createReportMaterialGroupTable.
    /// </summary>
    public string columnHeaderColor = "#507093";
    public string summaryColor = "#EBEBEB";
    /// <summary>
    /// Names of the hidden form fields that __doPostBack fills. Page_Load reads them to spot the
    /// "ForcedPostBack" target sent by the generated saveData script.
    /// </summary>
    const string postEventSourceID = "__EVENTTARGET";
    const string postEventArgumentID = "__EVENTARGUMENT";

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            string id = "";

            // Sessions without a language default to 2. Every language check in this page treats 2
            // as the non-English text and any other value as English.
            if (Session["LangID"] == null)
            {
                Session["LangID"] = 2;
            }
            int lang = Convert.ToInt32(Session["LangID"]);

            setTheme(lang);

            objConn = objDB.EstablishConnection();
            Label2.Text = "<a href='../Inventory/Material_category_edit1.aspx?EditID=2&MaterialLevelID=1&MaterialGroupID=-1'>เพิ่มหมวดวัตถุดิบ</a>";

            // Asking for a postback reference makes ASP.NET emit the __doPostBack function and the
            // __EVENTTARGET/__EVENTARGUMENT fields, which the saveData script in the generated
            // table calls.
            Page.GetPostBackEventReference(this, string.Empty);

            //delete
            if (Request.QueryString.Get("del") != null)
            {
                // The value is a composite key such as "1_7_05". An empty value skips the delete,
                // but the page still redirects.
                id = Request.QueryString.Get("del");
                if (id != "")
                {
                    deleteReportMaterialGrouping(objDB, objConn, id);
                }

                // Redirecting drops the "del" parameter, so a refresh does not repeat the delete
                // and the list shows the table after the change.
                Response.Redirect("setReportMaterialGrouping.aspx");
            }

            //edit
            if (Request.QueryString.Get("edit") != null)
            {
                // Used only on first load, to pick which row createReportMaterialGroupTable
                // renders with input controls instead of plain text.
                id = Request.QueryString.Get("edit");
            }


            // On a postback the table is not rebuilt here. A successful save redirects, so the
            // next GET rebuilds it.
            if (!IsPostBack)//first time
            {             
                createDDListGroup();
                createDDListMaterialDept(objDB, objConn);
                lbTable.Text = createReportMaterialGroupTable(objDB, objConn, id);
            }
            else//post back
            {
                // Retrieve the name of the Event Source Control and the associated Argument variables.
                string postSourceElement = Request[postEventSourceID] == null ? String.Empty : Request[postEventSourceID];
                string postEventArgument = Request[postEventArgumentID] == null ? String.Empty : Request[postEventArgumentID];
                

                // Only the generated saveData script posts with this target. Its argument is the
                // old composite key of the row being edited.
                if (postSourceElement == "ForcedPostBack")
                {
                    // Process the postback
                    saveReportMaterialGrouping(postEventArgument);
                }

            }

        }
        catch (Exception err)
        {
            lbError.Text = err.Message;
        }
    }

    protected void setTheme(int lang)
    {
        // Language 2 gets the non-English captions. Every other value falls through to the English
        // ones.
        if (lang == 2)
        {
            Label3.Text = "เพิ่มข้อมูล";
            Label4.Text = "เลือกกลุ่ม :";
            Label5.Text = "ชื่อกลุ่ม :";
            Label6.Text = "รหัสหมวด :";
            Label7.Text = "จัดเรียง :";
        }
        else
        {
            Label3.Text = "Add Data";
            Label4.Text = "Choose Group :";
            Label5.Text = "Group Name :";
            Label6.Text = "Dept Code :";
            Label7.Text = "Ordering :";
        }
    }

    protected void bntOK_Click(object sender, EventArgs e)
    {
        String sql = "";
        // MAX over an empty table yields NULL, which reads back as an empty string and is handled
        // below.
        String sql2 = "SELECT MAX(SubGroupingID) AS lastestId FROM report_material_grouping";
        String GroupingID = "";
        int SubGroupingID = 0;
        String GroupingName = "";
        String MaterialDeptCode = "";
        int ordering = 0;
        DataTable dt = new DataTable();

        GroupingID = ddListGroup.SelectedValue;
        GroupingName = txtMaterialGroupName.Text;
        MaterialDeptCode = ddListMaterialDept.SelectedValue;

        // A blank ordering means 0. Non-numeric text returns without inserting anything and
        // without redirecting, so the form stays as typed.
        if (txtOrdering.Text != "")
        {
            if (!int.TryParse(txtOrdering.Text, out ordering))
            {
                return;
            }
        }
        else
        {
            ordering = 0;
        }

        dt = objDB.List(sql2, objConn);
        if (dt.Rows[0]["lastestId"].ToString() != "")
        {
            // Each new row takes the next SubGroupingID across the whole table, not per group. For
            // example, a maximum of 7 gives 8.
            SubGroupingID = Convert.ToInt32(dt.Rows[0]["lastestId"]) + 1;
        }
        else
        {
            SubGroupingID = 1;
        }

        // The value comes from ddListGroup, whose items are only "1" and "2".
        int groupingIDValue = Convert.ToInt32(GroupingID);

        sql = "INSERT INTO report_material_grouping(GroupingID,SubGroupingID,GroupingName,MaterialDeptCode,Ordering) VALUES("
            + groupingIDValue + ","
            + SubGroupingID + ",'"
            + MySqlHelper.EscapeString(GroupingName) + "','"
            + MySqlHelper.EscapeString(MaterialDeptCode) + "',"
            + ordering + ")";
       
        objDB.sqlExecute(sql, objConn);

        // The reload rebuilds the department list, so the code just assigned drops out of it.
        Response.Redirect("setReportMaterialGrouping.aspx");
    }

    //create DropDownList by Language
    protected void createDDListGroup()
    {
        int lang = Convert.ToInt32(Session["LangID"]);

        if (lang == 2)
        {
            // The values 1 and 2 must match dCode in createReportMaterialGroupTable, which draws
            // one section per code.
            ddListGroup.Items.Insert(0, "ของแห้ง"); ddListGroup.Items[0].Value = "1";
            ddListGroup.Items.Insert(1, "Bakery"); ddListGroup.Items[1].Value = "2";
        }
        else
        {
            ddListGroup.Items.Insert(0, "Dried Food"); ddListGroup.Items[0].Value = "1";
            ddListGroup.Items.Insert(1, "Bakery"); ddListGroup.Items[1].Value = "2";
        }
    }

    protected void createDDListMaterialDept(CDBUtil db, MySqlConnection conn)
    {
        DataTable dt = new DataTable();
        // Only non-deleted departments not yet in any grouping are offered, so each department
        // code can be added through this form only once.
        String sql = "SELECT * FROM materialdept WHERE deleted=0 AND materialdeptcode NOT IN(SELECT materialdeptcode FROM report_material_grouping)";

        dt = db.List(sql, conn);

        ddListMaterialDept.DataSource = dt;
        ddListMaterialDept.DataTextField = "MaterialDeptName"; //text
        ddListMaterialDept.DataValueField = "MaterialDeptCode"; //value
        ddListMaterialDept.DataBind();
    }

    protected String createReportMaterialGroupTable(CDBUtil db, MySqlConnection conn, String id)
    {
        int lang = Convert.ToInt32(Session["LangID"]);
        String table = "";
        String findingStr = "";
        String genID = "";
        String matdeptName = "";
        String matDeptOptions = "";
        String activeStr = "";
        String[] mysplit;

        // All grouping rows are loaded once and then split into the two group sections with
        // DataTable.Select.
        String sql = "SELECT * FROM report_material_grouping ORDER BY ordering,groupingid,subgroupingid,materialdeptcode";
        // Every department is loaded, deleted ones included, so an existing grouping row can still
        // show its department name.
        String sqlMatDept = "SELECT * FROM materialdept";
        // The same unassigned-department query as the add form. Its rows become the extra options
        // of the department select in edit mode.
        String sqlMatDept_notYet = "SELECT * FROM materialdept WHERE deleted=0 AND materialdeptcode NOT IN(SELECT materialdeptcode FROM report_material_grouping)";
        String[] dName = new String[2];
        dName[0] = "ของแห้ง";
        dName[1] = "Bakery";
        String[] dCode = new String[2];
        dCode[0] = "1";
        dCode[1] = "2";

        DataTable dataTable = new DataTable();
        DataTable dataTableMatDept = new DataTable();
        DataTable dataTableMatDept_notYet = new DataTable();
        DataRow[] foundRow = null;
        DataRow[] foundRow_matDept = null;

        dataTable = db.List(sql, conn);
        dataTableMatDept = db.List(sqlMatDept, conn);
        dataTableMatDept_notYet = db.List(sqlMatDept_notYet, conn);
        // When id is empty the split gives a single empty part. The first comparison in the
        // edit-mode test is then false, and && stops before mysplit[1] is read.
        mysplit = id.Split('_');


        for (int q = 0; q < dataTableMatDept_notYet.Rows.Count; q++)
        {
            matDeptOptions = matDeptOptions + "<option value='" + dataTableMatDept_notYet.Rows[q]["MaterialDeptCode"].ToString() + "'>" + dataTableMatDept_notYet.Rows[q]["MaterialDeptName"].ToString() + "</option>";
        }


        //start creating table and header tr
        table += "<table class='text' cellspacing='0' align='Left' border='1' style='border-collapse:collapse;'>";
        table += "<tr class='smallTdHeader' style='min-width:980px;color:White;background-color:" + columnHeaderColor + ";font-weight:bold;height: 40px;'>";
        table += "<th align='center' style='min-width:50px;'>#</th>";
        if (lang == 2)
        {
            // dName is reset for the language because it supplies both the section headings and
            // the option texts of the group select in edit mode.
            dName[0] = "ของแห้ง"; dName[1] = "Bakery";

            table += "<th align='center' style='min-width:200px;'>กลุ่มเอกสาร</th>";
            table += "<th align='center' style='min-width:200px;'>วัตถุดิบ</th>";
            table += "<th align='center' style='min-width:50px;'>จัดเรียง</th>";
            table += "<th align='center' style='min-width:20px;'>แก้ไข</th>";
            table += "<th align='center' style='min-width:20px;'>ลบ</th>";
        }
        else
        {
            dName[0] = "Dried Food"; dName[1] = "Bakery";
            
            table += "<th align='center' style='min-width:200px;'>Document Group</th>";
            table += "<th align='center' style='min-width:200px;'>Material</th>";
            table += "<th align='center' style='min-width:50px;'>Ordering</th>";
            table += "<th align='center' style='min-width:20px;'>Edit</th>";
            table += "<th align='center' style='min-width:20px;'>Delete</th>";
        }
        table += "</tr>";

        for (int i = 0; i < dName.Length; i++)
        {
            // This builds a filter such as "GroupingID = 1". Rows that carry any code other than 1
            // or 2 fall into no section and are not listed.
            findingStr = "GroupingID = " + dCode[i];
            foundRow = dataTable.Select(findingStr);

            table += "<tr class='text'>";
            table += "<th align='left' colspan='6' style='min-width:980px;background-color:" + summaryColor + ";font-weight:bold;'>" + dName[i] + "</th>";
            table += "</tr>";

            // An upper bound of -1 means no rows, so the group's heading row is drawn with nothing
            // beneath it.
            if (foundRow.GetUpperBound(0) >= 0)
            {
                for (int j = 0; j < foundRow.Length; j++)
                {
                    findingStr = "MaterialDeptCode = '" + foundRow[j]["MaterialDeptCode"].ToString() + "'";
                    foundRow_matDept = dataTableMatDept.Select(findingStr);

                    //set status
                    genID = foundRow[j]["GroupingID"].ToString() + "_" + foundRow[j]["SubGroupingID"].ToString() + "_" + foundRow[j]["MaterialDeptCode"].ToString();
                    matdeptName = foundRow[j]["MaterialDeptCode"].ToString();
                    // Without a matching department row only the code is shown. With one, the code
                    // and name are joined, for example "05" and "Rice" give "05 Rice".
                    if (foundRow_matDept.GetUpperBound(0) >= 0)
                    {
                        matdeptName = foundRow[j]["MaterialDeptCode"].ToString() + " " + foundRow_matDept[0]["MaterialDeptName"].ToString();
                    }
                    
                    // Only the row whose three key parts all equal the parts of the "edit" id is
                    // drawn with inputs.
                    if (mysplit[0] == foundRow[j]["GroupingID"].ToString() && mysplit[1] == foundRow[j]["SubGroupingID"].ToString() && mysplit[2] == foundRow[j]["MaterialDeptCode"].ToString())//edit mode
                    {
                        table += "<tr class='text' style='min-width:980px;'>";
                        table += "<td align='center'>" + (j + 1) + "</td>"; //index
                        table += "<td align='left'>"; //group
                        // These input names are what saveReportMaterialGrouping reads from
                        // Request.Form, so they must stay in step with it.
                        table += "<select name='ddListNewGrouping'>";

                        for (int k = 0; k < dName.Length; k++)
                        {
                            activeStr = "";
                            if (dCode[k] == foundRow[j]["GroupingID"].ToString())
                            {
                                activeStr = "selected";
                            }
                            table += "<option value='" + dCode[k] + "' " + activeStr + ">" + dName[k] + "</option>";
                        }

                        table += "</select>";
                        table += "<input type='text' name='txtNewGroupingName' size='50' value='" + HttpUtility.HtmlEncode(foundRow[j]["GroupingName"].ToString()) + "' />";
                        table += "</td>";
                        table += "<td align='left'>"; //materialdept
                        table += "<select name='ddListNewMaterialDept'>";
                        // The row's current department comes first, so the browser selects it by
                        // default. The unassigned departments follow, and departments used by
                        // other rows are not offered.
                        table += "<option value='" + foundRow[j]["MaterialDeptCode"].ToString() + "'>" + (foundRow_matDept.GetUpperBound(0) >= 0 ? foundRow_matDept[0]["MaterialDeptName"].ToString() : foundRow[j]["MaterialDeptCode"].ToString()) + "</option>";
                        table += matDeptOptions;
                        table += "</select>";
                        table += "</td>";
                        // The row number j + 1 restarts at 1 in each group section.
                        table += "<td align='center'><input type='text' name='txtNewOrdering' size='5' value='" + foundRow[j]["Ordering"].ToString() + "' /></td>"; //ordering
                        table += "<td align='center'><a href='#' onclick='saveData(\"" + foundRow[j]["GroupingID"].ToString() + "\",\"" + foundRow[j]["SubGroupingID"].ToString() + "\",\"" + foundRow[j]["MaterialDeptCode"].ToString() + "\")'><img src='../images/BackOffice/save.GIF' /></a></td>"; //save button
                        table += "<td align='center'><a href='setReportMaterialGrouping.aspx?del=" + genID + "'><img src='../images/BackOffice/delete.png' /></a></td>"; //delete button
                        table += "</tr>";
                        // saveData joins the three old key parts with underscores and posts them
                        // as the event argument under the "ForcedPostBack" target that Page_Load
                        // checks.
                        table += "<script type=\"text/javascript\">function saveData(param1,param2,param3){var id=param1+'_'+param2+'_'+param3;__doPostBack('ForcedPostBack', id);}</script>"; //script insert here    
                    }
                    else //show mode
                    {
                        table += "<tr class='text' style='min-width:980px;'>";
                        table += "<td align='center'>" + (j + 1) + "</td>";
                        table += "<td align='left'>" + HttpUtility.HtmlEncode(foundRow[j]["GroupingName"].ToString()) + "</td>";
                        table += "<td align='left'>" + matdeptName + "</td>";
                        table += "<td align='center'>" + foundRow[j]["Ordering"].ToString() + "</td>";
                        table += "<td align='center'><a href='setReportMaterialGrouping.aspx?edit=" + genID + "'><img src='../images/BackOffice/edit.png' /></a></td>"; //edit button
                        table += "<td align='center'><a href='setReportMaterialGrouping.aspx?del=" + genID + "' onclick='javascript:return confirm(\"Are you want to delete?\");'><img src='../images/BackOffice/delete.png' /></a></td>"; //delete button
                        table += "</tr>";
                    }
                }
            }
        }

        table += "</table>";

        return table;
    }

    protected void deleteReportMaterialGrouping(CDBUtil db, MySqlConnection conn, String id)
    {
        String[] mydata = id.Split('_');
        String sql = "";
        int groupingID, subGroupingID;

        // Nothing is deleted unless the key splits into exactly three parts and the first two
        // parse as integers.
        if (mydata.Length == 3 && int.TryParse(mydata[0], out groupingID) && int.TryParse(mydata[1], out subGroupingID))
        {
            //partial primary key
            sql = "DELETE FROM report_material_grouping WHERE GroupingID=" + groupingID + " AND SubGroupingID=" + subGroupingID + " AND MaterialDeptCode='" + MySqlHelper.EscapeString(mydata[2]) + "'";
            db.sqlExecute(sql, conn);
        }
        
    }

    protected void saveReportMaterialGrouping(string id)
    {
        // The id holds the old key of the row, while the four form fields hold its new values.
        // SubGroupingID is kept, and the other three columns may change.
        String[] mydata = id.Split('_');
        String sql = "";
        String GroupingID = "";
        String GroupingName = "";
        String MaterialDeptCode = "";
        String Ordering = "0";
        int newGroupingID, newOrdering, oldGroupingID, oldSubGroupingID;

        GroupingID = Request.Form.Get("ddListNewGrouping").ToString();
        GroupingName = Request.Form.Get("txtNewGroupingName").ToString();
        MaterialDeptCode = Request.Form.Get("ddListNewMaterialDept").ToString();
        Ordering = Request.Form.Get("txtNewOrdering").ToString();

        // If any number fails to parse, including a blank ordering field, no update runs, but the
        // page still redirects.
        if (mydata.Length == 3
            && int.TryParse(GroupingID, out newGroupingID) && int.TryParse(Ordering, out newOrdering)
            && int.TryParse(mydata[0], out oldGroupingID) && int.TryParse(mydata[1], out oldSubGroupingID))
        {
            //partial primary key
            sql = "UPDATE report_material_grouping SET GroupingID=" + newGroupingID + ",GroupingName='" + MySqlHelper.EscapeString(GroupingName) + "',MaterialDeptCode='" + MySqlHelper.EscapeString(MaterialDeptCode) + "',Ordering=" + newOrdering + " WHERE GroupingID=" + oldGroupingID + " AND SubGroupingID=" + oldSubGroupingID + " AND MaterialDeptCode='" + MySqlHelper.EscapeString(mydata[2]) + "'";
            objDB.List(sql, objConn);
        }


        // The redirect drops the "edit" parameter, so the reloaded list shows every row in plain
        // view.
        Response.Redirect("setReportMaterialGrouping.aspx");
    }

}
