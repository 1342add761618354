"""Tests of setReportMaterialGrouping.aspx through HTTP, as run.sh test serves it.
Usage: python3 tests/test_page.py PAGE_URL DATABASE"""
import html, re, subprocess, sys, urllib.parse, urllib.request

URL, DB = sys.argv[1], sys.argv[2]


def sql(query):
    out = subprocess.run(["mariadb", "--default-character-set=utf8mb4", "-N", "-B", DB, "-e", query],
                         capture_output=True, text=True, check=True).stdout
    return [tuple(line.split("\t")) for line in out.splitlines()]


def reset(groupings=""):
    sql("DELETE FROM report_material_grouping; DELETE FROM materialdept;"
        "INSERT INTO materialdept VALUES ('M01','Flour',0),('M02','Sugar',0),('M03','Salt',1);" + groupings)


def rows():
    return sql("SELECT GroupingID, SubGroupingID, GroupingName, MaterialDeptCode, Ordering"
               " FROM report_material_grouping ORDER BY SubGroupingID")


def get(query=""):
    with urllib.request.urlopen(URL + query) as response:
        return response.read().decode("utf-8")


def post(query, page, fields):
    """Posts the form of page, with its hidden fields, as the browser does; follows the redirect."""
    data = dict((name, html.unescape(value)) for name, value in
                re.findall(r'type="hidden" name="(__\w+)" id="\w+" value="([^"]*)"', page))
    data.update(fields)
    with urllib.request.urlopen(URL + query, urllib.parse.urlencode(data).encode()) as response:
        return response.read().decode("utf-8")


def table(page):
    return page.split('id="lbTable"')[1]


def test_list_shows_each_grouping_under_its_group():
    reset("INSERT INTO report_material_grouping VALUES (2,1,'Cake','M02',0),(1,2,'Dry','M01',0),"
          "(1,3,'Baker''s <Best>','M01',1);")
    page = table(get())
    positions = [page.index(text) for text in ("ของแห้ง", "Dry", "M01 Flour", "Bakery", "Cake", "M02 Sugar")]
    assert positions == sorted(positions), page
    assert "?edit=1_2_M01" in page and "?del=2_1_M02" in page, page
    # names are shown as text, in the list and in the edit input
    assert "<td align='left'>Baker&#39;s &lt;Best&gt;</td>" in page, page
    assert "value='Baker&#39;s &lt;Best&gt;'" in get("?edit=1_3_M01")


def test_add_stores_grouping_and_lists_it():
    reset()
    page = post("", get(), {"ddListGroup": "2", "txtMaterialGroupName": "ขนมปัง", "ddListMaterialDept": "M02",
                            "txtOrdering": "", "bntOK": "OK"})
    assert rows() == [("2", "1", "ขนมปัง", "M02", "0")], rows()
    assert "M02 Sugar" in table(page), page


def test_add_numbers_after_the_largest_subgroupingid():
    reset("INSERT INTO report_material_grouping VALUES (2,7,'Cake','M02',0);")
    post("", get(), {"ddListGroup": "1", "txtMaterialGroupName": "Dry", "ddListMaterialDept": "M01",
                     "txtOrdering": "3", "bntOK": "OK"})
    assert rows()[-1] == ("1", "8", "Dry", "M01", "3"), rows()


def test_department_list_holds_only_free_undeleted_departments():
    reset("INSERT INTO report_material_grouping VALUES (1,1,'Dry','M01',0);")
    select = re.search(r'<select name="ddListMaterialDept".*?</select>', get(), re.S).group(0)
    assert re.findall(r'value="(\w+)"', select) == ["M02"], select


def test_edit_shows_row_as_inputs_and_save_updates_it():
    reset("INSERT INTO report_material_grouping VALUES (1,1,'Dry','M01',6);")
    page = get("?edit=1_1_M01")
    assert "name='txtNewGroupingName' size='50' value='Dry'" in page, page
    assert "name='txtNewOrdering' size='5' value='6'" in page, page
    assert "<option value='M01'>Flour</option><option value='M02'>Sugar</option></select>" in page, page
    page = post("?edit=1_1_M01", page, {"__EVENTTARGET": "ForcedPostBack", "__EVENTARGUMENT": "1_1_M01",
                                        "ddListNewGrouping": "2", "txtNewGroupingName": "Cake",
                                        "ddListNewMaterialDept": "M02", "txtNewOrdering": "4"})
    assert rows() == [("2", "1", "Cake", "M02", "4")], rows()
    assert "txtNewGroupingName" not in page and "M02 Sugar" in table(page), page


def test_delete_removes_only_that_row():
    reset("INSERT INTO report_material_grouping VALUES (1,1,'Dry','M01',0),(2,2,'Cake','M02',0);")
    page = get("?del=1_1_M01")
    assert rows() == [("2", "2", "Cake", "M02", "0")], rows()
    assert "M01 Flour" not in table(page) and "M02 Sugar" in table(page), page


def test_bad_ordering_or_id_changes_nothing():
    reset("INSERT INTO report_material_grouping VALUES (1,1,'Dry','M01',6);")
    post("?edit=1_1_M01", get("?edit=1_1_M01"), {"__EVENTTARGET": "ForcedPostBack", "__EVENTARGUMENT": "1_1_M01",
                                                 "ddListNewGrouping": "2", "txtNewGroupingName": "Cake",
                                                 "ddListNewMaterialDept": "M01", "txtNewOrdering": "x"})
    for bad in ("1_1", "x_1_M01"):
        get("?del=" + bad)
    assert rows() == [("1", "1", "Dry", "M01", "6")], rows()


if __name__ == "__main__":
    failed = 0
    tests = [(name, test) for name, test in globals().items() if name.startswith("test_")]
    for name, test in tests:
        try:
            test()
            print("ok  ", name)
        except Exception as error:
            failed += 1
            print("FAIL", name, repr(error)[:2000])
    print(f"{len(tests) - failed} passed, {failed} failed")
    sys.exit(1 if failed else 0)
