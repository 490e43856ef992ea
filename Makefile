# Builds the program and the stand-in (stubs/), runs the tests under Xvfb, or starts the program.
STUBS = stubs/libwin32.so stubs/libuser32.so stubs/libhid.so stubs/libsetupapi.so
WITH_STUBS = LD_LIBRARY_PATH=$(CURDIR)/stubs LD_PRELOAD=$(CURDIR)/stubs/libwin32.so
PANEL_IMAGE ?= $(CURDIR)/panel.img
TESTS = tests/bin/Debug/net48

.PHONY: test run

stubs/libwin32.so: stubs/win32.c
	gcc -shared -fPIC -O2 -Wall -o $@ $< -lpthread -ldl

stubs/lib%.so: stubs/libwin32.so
	ln -sf libwin32.so $@

test: $(STUBS)
	dotnet build tests
	cd $(TESTS) && PANEL_IMAGE=$(CURDIR)/$(TESTS)/panel.img xvfb-run -a env $(WITH_STUBS) mono xunit.console.exe ELVAVEL_OC_Panel_FW.Tests.dll -noappdomain

run: $(STUBS)
	dotnet build src
	PANEL_IMAGE=$(PANEL_IMAGE) $(WITH_STUBS) mono src/bin/Debug/net48/ELVAVEL_OC_Panel_FW.exe
